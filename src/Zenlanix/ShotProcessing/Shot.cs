using System;
using System.Collections.Generic;
using Zenlanix.Extensions;
using SQLite;
using FSXLiveClient.Models;
using Zenlanix.SDK;
using static Zenlanix.SDK.SDKDataModel;
using FSS;
using BallData = FSXLiveClient.Models.BallData;
using ClubData = FSXLiveClient.Models.ClubData;
using AltimeterData = FSS.AltimeterData;

namespace Zenlanix.ShotProcessing
{
	/// <summary>
	/// A data model for a single golf shot that contains information about the ball flight, club data, projectile data, and other relevant information about the shot
	/// </summary>
	public class Shot : IShot
	{
		#region "Database"
		/// <summary>
		/// The key is assigned by SQLite when the record is inserted.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		#endregion

		#region "Data"
		public BallData BallData { get; set; }
		public ClubData ClubData { get; set; }
		public AltimeterData AltimeterData { get; set; }
		public ProjectileData ProjectileData { get; set; }

		/// <summary>
		/// Sampled flight points and velocities, replaced when spin data is processed.
		/// </summary>
		public List<SerializableVector3> ProjectilePositions { get; set; }
		public List<SerializableVector3> ProjectileVelocities { get; set; }
		public SerializableVector3 ImpactOffset { get; set; }
		/// <summary>
		/// Set only once rollout has been computed via ProcessTotalDistance or
		/// ProcessSingleFrameTotalDistance.
		/// </summary>
		public SerializableVector3 EndpointAfterRolling { get; set; }
		public float SpinAxisDegrees { get; set; }
		public float FaceToPath { get; set; }

		//Extra tracking data that wont live in the database
		[Ignore]public bool SpinProcessed { get; set; }
		[Ignore]public bool ClubProcessed { get; set; }
		/// <summary>
		/// Shot number from the device, used to pair later spin data with this shot.
		/// </summary>
		public uint ShotDeviceNumber { get; set; }
		#endregion

		[Ignore]public bool TargetHit { get; set; }
		[Ignore]public Guid Guid { get; set; }
	}
}
