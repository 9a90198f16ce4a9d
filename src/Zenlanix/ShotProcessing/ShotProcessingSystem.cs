/*
 * Turns device events into Shot records and announces each stage through public callbacks.
 * Initialize creates the FlightProcessor and subscribes to four events. A ball launch builds a new
 * current shot from a flight simulation, spin and club events later fill in that current shot, and
 * a screen impact does all three in one job queued on the Unity main thread. Callers report where
 * the ball stopped through the two total-distance methods, which also act on the current shot. The
 * latest shots are kept newest first in a small cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlanix.Extensions;
using Zenlanix.Flight;
using Zenlanix.SDK;
using static Zenlanix.SDK.SDKDataModel;
using Zenlanix.SDK.Utility;
using Zenlanix.Tools;
using UnityEngine;
using FSS;
using FSXLiveClient.Models;
using UniRx;
using BallData = FSXLiveClient.Models.BallData;
using ClubData = FSXLiveClient.Models.ClubData;
using AltimeterData = FSS.AltimeterData;
using Logger = Zenlanix.Tools.Logger;

namespace Zenlanix.ShotProcessing
{
	public class ShotProcessingSystem
	{
		/// <summary>
		/// Created in Initialize. AddShot, ProcessSpin and SetCameraData all use it, so Initialize
		/// must run first.
		/// </summary>
		public FlightProcessor flightProcessor { get; private set; }
		
		public Shot ShotBeingProcessed
		{
			get { return _shotBeingProcessed; }
		}
		
		/// <summary>
		/// The single shot that spin, club and total-distance updates apply to; each new launch or
		/// screen impact replaces it.
		/// </summary>
		private Shot _shotBeingProcessed;

		private const float ConvertMPHToMS = 0.44704f;

		/// <summary>
		/// Function that is triggered when a Shot has been taken. Useful for drawing the result of the shot in a minimap visualization, and also allows the user of this API to store the Shots for post swing analysis.
		/// </summary>
		public Action<IShot> OnShotTaken;
		/// <summary>
		/// Function that is triggered when a Shots spin data has been calculated.
		/// </summary>
		public Action<IShot> OnSpinProcessed;
		/// <summary>
		/// Function that is triggered when a Shots club data has been fully calculated.
		/// </summary>
		public Action<IShot> OnClubProcessed;
		/// <summary>
		/// Function that is triggered when a Shots total distance has been calculated.
		/// </summary>
		public Action<IShot> OnTotalDistanceProcessed;
		/// <summary>
		/// Function that is triggered when a Shots total distance has been calculated on a single frame.
		/// </summary>
		public Action<IShot> OnSimulatedTotalDistanceProcessed;

		private void TriggerOnShotTaken(IShot shot)
		{			
			OnShotTaken?.Invoke(shot);
		}

		private void TriggerOnSpinProcessed(IShot shot)
		{
			OnSpinProcessed?.Invoke(shot);
		}

		private void TriggerOnClubProcessed(IShot shot)
		{
			OnClubProcessed?.Invoke(shot);
		}

		private void TriggerOnTotalDistanceProcessed(IShot shot)
		{
			OnTotalDistanceProcessed?.Invoke(shot);
		}

		private void TriggerOnSimulatedTotalDistanceProcessed(IShot shot)
		{
			OnSimulatedTotalDistanceProcessed?.Invoke(shot);
		}

		/// <summary>
		/// Each call adds another subscription per event and builds a fresh FlightProcessor.
		/// </summary>
		public void Initialize(IDeviceEvents calculations)
		{
			flightProcessor = new FlightProcessor();
			
			calculations.OnBallLaunchCalculated += HandleOnBallLaunch;
			calculations.OnScreenImpactCalculated += HandleOnScreenImpact;
			calculations.OnSpinDataCalculated += HandleOnSpinData;
			calculations.OnClubDataCalculated += HandleOnClubData;			
		}
		
		/// <summary>
		/// Runs on whatever thread raises the event; unlike screen impacts, it is not queued on the
		/// main thread.
		/// </summary>
		private void HandleOnBallLaunch(ProjectileData projectileData)
		{
			AddShot(projectileData);
		}
		
		/// <summary>
		/// Replaces the current shot first, so spin or club data arriving afterwards is applied to
		/// this one.
		/// </summary>
		private Shot AddShot(ProjectileData projectileData)
		{               
			_shotBeingProcessed = new Shot();
			_shotBeingProcessed.ProjectileData = projectileData;
			_shotBeingProcessed.Guid = Guid.NewGuid();

			_shotBeingProcessed.BallData = new BallData();

			(List<Vector3> positions, List<Vector3> velocities, Vector3 impactOffset) = flightProcessor.ProcessFlight(projectileData);

			_shotBeingProcessed.ProjectilePositions = positions.ToSerizableVector3();
			_shotBeingProcessed.ProjectileVelocities = velocities.ToSerizableVector3();
			
			if (_shotBeingProcessed.AltimeterData == null)
			{
				_shotBeingProcessed.AltimeterData = new AltimeterData();
			}

			// Any exception while filling ball data is logged and swallowed. The shot is still
			// cached and announced, possibly with only some fields set.
			try
			{
				_shotBeingProcessed.BallData.FlightCarryDistance_M = (float)projectileData.FlightEquation.GetCarryMeters();
				_shotBeingProcessed.BallData.Azimuth_DEG = projectileData.BallLaunch.AzimuthDeg;
				// Converts mph to m/s: 100 mph becomes 44.704 m/s.
				_shotBeingProcessed.BallData.BallSpeed_MS = projectileData.BallLaunch.BallSpeedMPH * ConvertMPHToMS;
				_shotBeingProcessed.BallData.Elevation_DEG = projectileData.BallLaunch.LaunchAngleDeg;
				_shotBeingProcessed.BallData.BackSpin_RPM = projectileData.BallLaunch.BackSpinRPM;
				_shotBeingProcessed.BallData.SideSpin_RPM = projectileData.BallLaunch.SideSpinRPM;                                                                 
				var peakPosition = projectileData.FlightEquation.GetPeakPosition();
				_shotBeingProcessed.BallData.FlightMaxHeight_M = peakPosition != null ? (float)peakPosition.Y_meters : 0.0f;
				// Offline comes from the x of the first and last simulated positions. An empty
				// list throws here and lands in the catch.
				_shotBeingProcessed.BallData.FlightOfflineDistance_M = DataProcessor.GetOffline(_shotBeingProcessed.ProjectilePositions[0].x, _shotBeingProcessed.ProjectilePositions[_shotBeingProcessed.ProjectilePositions.Count-1].x);
				_shotBeingProcessed.ImpactOffset = (SerializableVector3)impactOffset;

				// IsProjectileDataOfShot later compares against this device shot number in
				// ProcessSpin.
				_shotBeingProcessed.ShotDeviceNumber = projectileData.BallLaunch.ShotNumber;

				_shotBeingProcessed.SpinProcessed = false;				
				_shotBeingProcessed.ClubProcessed = false;
			}
			catch (Exception e)
			{
				Logger.LogError(e.Message, Logger.LogPrefixEnum.NONE);
			}

			// The shot is cached before listeners are told, so OnShotTaken handlers run after the
			// cache already holds it.
			CacheShot(_shotBeingProcessed);
			
			TriggerOnShotTaken(_shotBeingProcessed);
			
			return _shotBeingProcessed;
		}
		
		/// <summary>
		/// Club data goes to the current shot without checking its shot number, unlike spin data.
		/// </summary>
		private void HandleOnClubData(ProjectileData projectileData)
		{
            if (_shotBeingProcessed != null)
            {
				ProcessClub(projectileData, _shotBeingProcessed);
            }
			else
			{
				Logger.LogWarning("Could not find _shotBeingProcessed in shotCache", Logger.LogPrefixEnum.NONE);
			}            
		}
		
		/// <summary>
		/// Copies device club values into a ClubData, converting speeds from mph to m/s, then
		/// rebuilds the altimeter data and fires OnClubProcessed.
		/// </summary>
		private void ProcessClub(ProjectileData projectileData, Shot shot)
		{
    		if (shot == null)
    		{
				throw new ArgumentNullException("shot was null!");
			}
			
			var serializedClubData = new ClubData();
			var clubData = projectileData.ClubData;

			serializedClubData.ClosureRate_DEGS = clubData.ClosingRateDegSec;
			serializedClubData.FaceImpactVertical_MM = clubData.VerticalImpact_mm;
			serializedClubData.FaceImpactHorizontal_MM = clubData.HorizontalImpact_mm;
			serializedClubData.FAxis_DEG = clubData.FAxisDeg;
			serializedClubData.Loft_DEG = clubData.LoftDeg;
			serializedClubData.Lie_DEG = clubData.LieDeg;
			serializedClubData.FaceToTarget_DEG = clubData.FaceAngleDeg;
			serializedClubData.ClubPath_DEG = clubData.HorizontalPathDeg;
			serializedClubData.AngleOfAttack_DEG = clubData.VerticalPathDeg;
			serializedClubData.ClubSpeedAtImpact_MS = clubData.ClubSpeedAtImpactMPH * ConvertMPHToMS;
			serializedClubData.ClubSpeed_MS = clubData.ClubSpeedMPH * ConvertMPHToMS;
			serializedClubData.ShotID = clubData.ShotNumber.ToString();

			// Efficiency is computed only for a nonzero club speed; otherwise it is set to 0.
			if (clubData.ClubSpeedMPH != 0)
			{
				serializedClubData.Efficiency =
					DataProcessor.GetClubEfficiency(projectileData.BallLaunch.BallSpeedMPH, clubData.ClubSpeedMPH);
			}
			else
			{
				serializedClubData.Efficiency = 0;
			}

			shot.ClubData = serializedClubData;
			
			shot.FaceToPath = DataProcessor.GetFaceToPath(clubData.FaceAngleDeg, clubData.HorizontalPathDeg);
			// Replaces the shot's altimeter data; when the event carries none, the new empty
			// object stays.
			shot.AltimeterData = new AltimeterData();
			if (projectileData.AltimeterData != null)
			{
				shot.AltimeterData.AltitudeFt = projectileData.AltimeterData.AltitudeFt;
				shot.AltimeterData.PressureMbar = projectileData.AltimeterData.PressureMbar;
				shot.AltimeterData.TemperatureDegC = projectileData.AltimeterData.TemperatureDegC;
			}

			shot.ClubProcessed = true;
			TriggerOnClubProcessed(shot);
		}

		private void HandleOnSpinData(ProjectileData projectileData)
		{
            if (_shotBeingProcessed != null)
            {
				// The lambda reads _shotBeingProcessed when it runs on the main thread, not when
				// it is queued. If a launch replaced the shot in between, ProcessSpin fails its
				// shot-number check and throws.
				UnityMainThreadDispatcher.Instance().Enqueue(() => { ProcessSpin(projectileData, _shotBeingProcessed); });				
            }
			else
			{
				Logger.LogWarning("Could not find _shotBeingProcessed in shotCache", Logger.LogPrefixEnum.NONE);
			}            
		}
		
		/// <summary>
		/// Re-simulates the flight with the measured spin, replaces positions, velocities and
		/// impact offset, refreshes the spin-dependent ball data and fires OnSpinProcessed.
		/// </summary>
		private void ProcessSpin(ProjectileData projectileData, Shot shot)
		{
    		if (shot == null)
    		{
				throw new ArgumentNullException("shot was null!");
			}
			
			// Stops spin from being applied to a different shot; the comparison uses the device
			// shot number only.
			if (!IsProjectileDataOfShot(shot, projectileData))
			{
				throw new ProjectileDataMismatchToShotException("projectileData was not the ProjectileData of shot");
			}

    		(List<Vector3> positions, List<Vector3> velocities, Vector3 impactOffset) = flightProcessor.ProcessSpin(projectileData);
    		
    		float BackSpin = projectileData.SpinData.BackSpinRPM;
			float SideSpin = projectileData.SpinData.SideSpinRPM;

			shot.ProjectilePositions = positions.ToSerizableVector3();
			shot.ProjectileVelocities = velocities.ToSerizableVector3();

			shot.SpinAxisDegrees = DataProcessor.GetSpinAxis(SideSpin, BackSpin);
			shot.ImpactOffset = (SerializableVector3)impactOffset;

			shot.BallData.BackSpin_RPM = BackSpin;
			shot.BallData.SideSpin_RPM = SideSpin;
			shot.BallData.FlightCarryDistance_M = (float)projectileData.FlightEquation.GetCarryMeters();
			shot.BallData.TotalSpin_RPM = DataProcessor.GetTotalSpin(BackSpin, SideSpin);
			
			var peakPosition = projectileData.FlightEquation.GetPeakPosition();
			shot.BallData.FlightMaxHeight_M = peakPosition != null ? (float)peakPosition.Y_meters : 0.0f;
			// Same first-to-last x offline rule as AddShot, now applied to the spin-corrected
			// path.
			shot.BallData.FlightOfflineDistance_M =
				DataProcessor.GetOffline(shot.ProjectilePositions[0].x, shot.ProjectilePositions[shot.ProjectilePositions.Count-1].x);

			shot.SpinProcessed = true;

			TriggerOnSpinProcessed(shot);
		}
		
		private void HandleOnScreenImpact(ProjectileData projectileData)
		{
			// Adds the shot and then applies spin and club data in one main-thread job, each only
			// when present, in that order.
			UnityMainThreadDispatcher.Instance().Enqueue(() =>
			{
				var shot = AddShot(projectileData);

				if (projectileData.SpinData != null)
				{
					ProcessSpin(projectileData, shot);
				}

				if (projectileData.ClubData != null)
				{
					ProcessClub(projectileData, shot);
				}
			});			
		}

		/// <summary>
		/// Needs a current shot with at least one position. The start is the first simulated
		/// position, and offline compares its x with the end's x.
		/// </summary>
		public void ProcessTotalDistance(Vector3 endPosition)
		{
			_shotBeingProcessed.BallData.FlightTotalDistance_M = DataProcessor.GetTotalDistance((Vector3)_shotBeingProcessed.ProjectilePositions[0], endPosition);
			_shotBeingProcessed.BallData.FlightTotalOfflineDistance_M = DataProcessor.GetOffline(_shotBeingProcessed.ProjectilePositions[0].x, endPosition.x);
			_shotBeingProcessed.EndpointAfterRolling = (SerializableVector3)endPosition;
			
			TriggerOnTotalDistanceProcessed(_shotBeingProcessed);
		}

		/// <summary>
		/// Same calculation as ProcessTotalDistance, but fires OnSimulatedTotalDistanceProcessed
		/// instead.
		/// </summary>
		public void ProcessSingleFrameTotalDistance(Vector3 endPosition)
		{
			_shotBeingProcessed.BallData.FlightTotalDistance_M = DataProcessor.GetTotalDistance((Vector3)_shotBeingProcessed.ProjectilePositions[0], endPosition);
			_shotBeingProcessed.BallData.FlightTotalOfflineDistance_M = DataProcessor.GetOffline(_shotBeingProcessed.ProjectilePositions[0].x, endPosition.x);
			_shotBeingProcessed.EndpointAfterRolling = (SerializableVector3)endPosition;

			TriggerOnSimulatedTotalDistanceProcessed(_shotBeingProcessed);
		}

		public void SetCameraData(Camera camera)
		{
			flightProcessor.SetCameraData(camera);
		}
		
		/// <summary>
		/// Newest shot at index 0, holding at most ShotCacheSize entries.
		/// </summary>
		private List<Shot> shotCache = new List<Shot>();
		private const int ShotCacheSize = 10;
		
		private void CacheShot(Shot shot)
		{
			if (shotCache == null)
			{
				shotCache = new List<Shot>(ShotCacheSize);
			}

			// When the cache is full, the oldest entry (last index) is dropped before inserting,
			// so 10 entries stay 10.
			if (shotCache.Count == ShotCacheSize)
			{
				shotCache.RemoveAt(ShotCacheSize - 1);
			}

			shotCache.Insert(0, shot);
		}

		private Shot FindShot(uint shotID)
		{
			// First throws InvalidOperationException when no cached shot has this device number.
			// With duplicates, the newest wins because it sits at the front.
			return shotCache.First(shot => shot.ShotDeviceNumber == shotID);
		}
		
		private bool IsProjectileDataOfShot(Shot shot, ProjectileData projectileData)
		{
			return shot.ShotDeviceNumber == projectileData.BallLaunch.ShotNumber;
		}
				
		/// <summary>
		/// Thrown by ProcessSpin when the spin data's shot number differs from the shot's.
		/// </summary>
		public class ProjectileDataMismatchToShotException : System.Exception
		{
			public ProjectileDataMismatchToShotException(string message) : base(message) {}
		}	
	}
}
