using Zenlanix.Extensions;
using Zenlanix.ShotProcessing;
using Zenlanix.Tools;
using FSS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using Logger = Zenlanix.Tools.Logger;

namespace Zenlanix.SDK
{
    /// <summary>
    /// Implements the device event interfaces and the data-source and controller interfaces. The
    /// constructor hands this instance to both SDKs, so their callbacks arrive in the Handle*
    /// methods below. Most of its state sits in _sdkDataModel, but club mode and the
    /// connected-device list are static.
    /// </summary>
    public class SDKFacade : IDeviceEvents, IDeviceEventHandler, ISDKDataSource, ISDKController
    {
        #region Public Variables

        /// <summary>
        /// The FSS SDK instance that delivers device callbacks here. Its ScreenAPI is also given to
        /// the data model and receives ball launches when screen impact is enabled.
        /// </summary>
        public FSS.SDK sdk;

        /// <summary>
        /// Holds the device slots, the selected ball type and tracking mode, handedness, the last
        /// status model and the per-shot ProjectileData dictionary that every property and handler
        /// reads.
        /// </summary>
        private SDKDataModel _sdkDataModel;
        /// <summary>
        /// Set to one of the HandleOn*WorkText constants at the start of each work method, so it
        /// names the most recent kind of callback that was processed.
        /// </summary>
        private string _lastMessage;
        private GC2.SDKGC2 _sdkGC2;
        #endregion Public Variables

        #region Private Variables
        
        /// <summary>
        /// A static BehaviorSubject that starts at true and replays its latest value to each new
        /// subscriber. Both UpdateClubModeStatus methods push to it, and only when the mode
        /// actually changes.
        /// </summary>
        private static BehaviorSubject<bool> _onClubModeStatusUpdateSubject = new BehaviorSubject<bool>(true);

        /// <summary>
        /// Static, so all instances share it. HandleOnConnectWork adds each FSS.Device,
        /// HandleOnDisconnectWork removes it, and SetClubTrackingModeAsync and SetHandednessAsync
        /// send commands to every entry.
        /// </summary>
        private static List<Device> _connectedDevices = new List<Device>();

        /// <summary>
        /// Fires once per ball launch, before the accepting check and before any shot data is
        /// built.
        /// </summary>
        private Subject<Unit> _onPreShotLaunchSubject = new Subject<Unit>();

        /// <summary>
        /// The latest altimeter reading from an FSS.Device. Null means no reading is held, which
        /// makes the next status message from an FSS.Device fetch one. A launch from an FSS.Device
        /// uses the reading for the flight environment and then clears it.
        /// </summary>
        private FSS.AltimeterData _altimeterData = null;
        private DateTime _whenAltimeterDataWasTaken = new DateTime();
        #endregion Private Variables

        #region Constants
        /// <summary>
        /// Written to _lastMessage by the matching work method.
        /// </summary>
        private const string HandleOnImpactWorkText = "HandleOnImpactWork";
        private const string HandleOnBallLaunchWorkText = "HandleOnBallLaunchWork";
        private const string HandleOnSpinDataWorkText = "HandleOnSpinDataWork";
        private const string HandleOnClubDataWorkText = "HandleOnClubDataWork";
        private const string HandleOnStatusDataWorkText = "HandleOnStatusDataWork";
        private const string HandleOnConnectWorkText = "HandleOnConnectWork";
        private const string HandleOnDisconnectWorkText = "HandleOnDisconnectWork";

        /// <summary>
        /// Compared with exact, case-sensitive string equality by the Is* helpers. The Alt variants
        /// accept the hyphenated spellings of the same names.
        /// </summary>
        private const string GC2Name = "GC2";
        private const string GCHawkName = "GCHawk";
        private const string GCHawkAltName = "GC-Hawk";
        private const string PLMName = "PLM";
        private const string GC3Name = "GC3";
        private const string GCQuadName = "GCQuad";
        private const string GCQuadAltName = "GC-Quad";
        private const string QuadMaxName = "QuadMAX";
        private const string FalconName = "Falcon";

        /// <summary>
        /// Passed as the position count to every GetTrajectorySynchronous call in this class.
        /// </summary>
        private readonly int MaxBallPositionsToGenerate = 1000;
        /// <summary>
        /// The number of frames that DelayFrame holds back the single notification of the
        /// ball-launch pipeline.
        /// </summary>
        private readonly int DelayFrameCountForBallLaunch = 1;

        /// <summary>
        /// Millibars per psi, used as a divisor: 1013.25 mbar / 68.948 ≈ 14.70 psi.
        /// </summary>
        private const double MbarToPSIConvertion = 68.948;

        /// <summary>
        /// The last known club mode, shared statically. It starts at the enum's default value, and
        /// both Update methods compare against it, so repeating the current mode does nothing.
        /// </summary>
        private static FSS.StatusData.ClubMode _ballClubMode;
        #endregion Constants


        /// <summary>
        /// Builds both SDKs with this instance as their event handler, then a data model bound to
        /// the FSS screen API.
        /// </summary>
        public SDKFacade()
        {
            this.sdk = new FSS.SDK(this);
            this._sdkGC2 = new GC2.SDKGC2(this);
            this._sdkDataModel = new SDKDataModel(this.sdk.ScreenAPI);
            // With screen impact off, HandleOnBallLaunchWork computes a trajectory at once and
            // raises OnBallLaunchCalculated, instead of handing the launch to the screen API.
            this._sdkDataModel.IsUsingScreenImpact = false;
        }

        #region SDK Public Variables
        /// <summary>
        /// Left hand device
        /// </summary>
        /// <value>The left device.</value>
        public SDKDataModel.FSSDeviceInfo LeftDevice
        {
            get
            {
                return _sdkDataModel.GetLeftDevice;
            }
        }

        /// <summary>
        /// Right hand device
        /// </summary>
        /// <value>The right device.</value>
        public SDKDataModel.FSSDeviceInfo RightDevice
        {
            get
            {
                return _sdkDataModel.GetRightDevice;
            }
        }

        /// <summary>
        /// Sets the left hand device.
        /// </summary>
        /// <param name="connectedDevice">Connected device.</param>
        public void SetLeftDevice( SDKDataModel.FSSDeviceInfo connectedDevice)
        {
            Zenlanix.Tools.Logger.Log("SDKFacade - SetLeftDevice " +connectedDevice.DeviceSerial);
            // Storing the same DeviceObject in both the left and right slots is what
            // HasDualConnectedDevice reads as one dual device.
            _sdkDataModel.SetLeftDevice(connectedDevice);
        }

        /// <summary>
        /// Sets the right hand device.
        /// </summary>
        /// <param name="connectedDevice">Connected device.</param>
        public void SetRightDevice(SDKDataModel.FSSDeviceInfo connectedDevice)
        {
            Zenlanix.Tools.Logger.Log("SDKFacade - SetRightDevice " + connectedDevice.DeviceSerial);

            _sdkDataModel.SetRightDevice(connectedDevice);
        }

        /// <summary>
        /// Gets the max float substitute value.
        /// </summary>
        /// <returns>The float.</returns>
        public float MaxFloat
        {
            get
            {
                return this._sdkDataModel.GetMaxFloatSubstitute;
            }
        }

        /// <summary>
        /// Gets the tracking mode.
        /// </summary>
        /// <value>The tracking mode.</value>
        public FSS.TrackingMode TrackingMode
        {
            get
            {
                return this._sdkDataModel.SelectedTrackingMode;
            }
        }

        /// <summary>
        /// Sets the tracking mode.
        /// </summary>
        /// <param name="trackingMode">Tracking mode.</param>
        public void SetTrackingMode(FSS.TrackingMode trackingMode)
        {
            this._sdkDataModel.SelectedTrackingMode = trackingMode;
        }

        /// <summary>
        /// Sets the type of the ball.
        /// </summary>
        /// <param name="ballType">Ball type.</param>
        public void SetBallType(FSS.BallType ballType)
        {
            // Read when each launch builds its FlightEquation, and by HandleOnImpactWork to choose
            // the default backspin. A change made mid-shot therefore affects the impact default
            // but not the equation that was already built.
            this._sdkDataModel.SelectedBallType = ballType;
        }

        /// <summary>
        /// Gets the projectile origin.
        /// </summary>
        /// <returns>The projectile origin.</returns>
        /// <param name="model">Model.</param>
        /// <param name="isRightHanded">If set to <c>true</c> is right handed.</param>
        public Vector3 GetProjectileOrigin(FSS.ScreenAPI.Model model, bool isRightHanded)
        {
            // Index 0 selects the left-handed entry for the model and index 1 the right-handed
            // one. For example, GetProjectileOrigin(GC3, true) returns ProjectileOrigins[GC3][1].
            int handednessIndex = 0;
            if (isRightHanded)
            {
                handednessIndex = 1;
            }
            return _sdkDataModel.ProjectileOrigins[model][handednessIndex];
        }

        /// <summary>
        /// Gets the camera origin.
        /// </summary>
        /// <returns>The camera origin.</returns>
        /// <param name="model">Model.</param>
        /// <param name="isRightHanded">If set to <c>true</c> is right handed.</param>
        public Vector3 GetCameraOrigin(FSS.ScreenAPI.Model model, bool isRightHanded)
        {
            // Uses the same handedness indexing as GetProjectileOrigin: 0 for left, 1 for right.
            int handednessIndex = 0;
            if (isRightHanded)
            {
                handednessIndex = 1;
            }
            return _sdkDataModel.CameraOrigins[model][handednessIndex];
        }

        /// <summary>
        /// Gets the soft ware screen width.
        /// </summary>
        /// <value>The width of the screen.</value>
        public float ScreenWidth
        {
            get
            {
                return this._sdkDataModel.GetScreenWidth;
            }
        }

        /// <summary>
        /// Gets the soft ware screen height.
        /// </summary>
        /// <value>The height of the screen.</value>
        public float ScreenHeight
        {
            get
            {
                return this._sdkDataModel.GetScreenHeight;
            }
        }

        /// <summary>
        /// Gets or sets the height of the eye.
        /// </summary>
        /// <value>The height of the eye.</value>
        public float EyeHeight
        {
            get
            {
                return this._sdkDataModel.GetEyeHeight;
            }
        }

        /// <summary>
        /// Does the device think its right handed
        /// </summary>
        public bool IsDeviceRightHanded
        {
            get
            {
                // Overwritten by every status message, from its Handedness field.
                return this._sdkDataModel.IsDeviceRightHanded;
            }
        }

        /// <summary>
        /// Gets the last status device model.
        /// </summary>
        /// <value>The last status device model.</value>
        public FSS.ScreenAPI.Model LastStatusDeviceModel
        {
            get
            {
                // Updated by HandleOnConnectWork and by each status message, from the sender's
                // device type.
                return this._sdkDataModel.LastStatusDeviceModel;
            }
        }
        /// <summary>
        /// Gets an observable that fires every time the club mode changes
        /// </summary>
        public static IObservable<bool> OnClubModeStatusUpdateObservable
        {
            // AsObservable hides the subject, so callers can't push values. Because it is a
            // BehaviorSubject, a new subscriber gets the current mode at once.
            get { return _onClubModeStatusUpdateSubject.AsObservable(); }
        }
        #endregion SDK Public Variables

        #region FSS.Device Event Handlers
        /// <summary>
        /// These are plain Action properties, so assigning one replaces any earlier handler. They
        /// are invoked on whatever thread runs the queued work, which is the main thread when a
        /// dispatcher exists.
        /// </summary>
        public Action<object, EventArgs> OnDeviceDisconnected { get; set; }

        public Action<SDKDataModel.FSSDeviceInfo> OnDeviceConnected { get; set; }

        public Action<object, StatusData> OnStatusDataRecieved { get; set; }

        public Action<FSS.DeviceAssertDataArgs> OnHandleOnDeviceAssertData { get; set; }

        public Action<HitZoneData.PixelPoint> OnHitZoneDataRecieved { get; set; }

        public Action<SDKDataModel.ProjectileData> OnScreenImpactCalculated { get; set; }

        public Action<SDKDataModel.ProjectileData> OnSpinDataCalculated { get; set; }

        public Action<SDKDataModel.ProjectileData> OnClubDataCalculated { get; set; }

        public Action<SDKDataModel.ProjectileData> OnBallLaunchCalculated { get; set; }

        /// <summary>
        /// Static and shared by all instances. It is raised after the club-mode subject, with true
        /// only for DRIVER.
        /// </summary>
        public static Action<bool> OnClubModeStatusReceived { get; set; }
        #endregion FSS.Device Event Handlers

        #region SDK UI Event Handlers
        /// <summary>
        /// Static. It receives the size of _connectedDevices after each connect and disconnect of
        /// an FSS.Device.
        /// </summary>
        public static Action<int> OnDeviceConnectionEvent { get; set; }
        #endregion SDK UI Event Handlers

        #region SDK Observables
        /// <summary>
        /// Emits at the very start of every ball launch, even one that is then ignored because
        /// launches are not being accepted.
        /// </summary>
        public IObservable<Unit> OnPreShotLaunchObservable
        {
            get { return _onPreShotLaunchSubject.AsObservable(); }
        }
        #endregion SDK Observables

        #region SDK Helper Functions
        /// <summary>
        /// Determines the type of the device.
        /// </summary>
        /// <returns>The device type.</returns>
        /// <param name="deviceType">Device type.</param>
        public static SDKDataModel.DeviceType DetermineDeviceType(DeviceInfo.DeviceTypes deviceType)
        {
            // Maps SDK device types one to one. Any type not listed falls back to GC3 instead of
            // throwing.
            switch (deviceType)
            {
                case (DeviceInfo.DeviceTypes.GC2):
                    return SDKDataModel.DeviceType.GC2;
                case (DeviceInfo.DeviceTypes.GCH):
                    return SDKDataModel.DeviceType.GCH;
                case (DeviceInfo.DeviceTypes.GC3):
                    return SDKDataModel.DeviceType.GC3;
                case (DeviceInfo.DeviceTypes.GC3S):
                    return SDKDataModel.DeviceType.GC3S;
                case (DeviceInfo.DeviceTypes.LaunchPro):
                    return SDKDataModel.DeviceType.LaunchPro;
                case (DeviceInfo.DeviceTypes.GCQ):
                    return SDKDataModel.DeviceType.GCQ;
                case (DeviceInfo.DeviceTypes.LPi):
                    return SDKDataModel.DeviceType.LPi;
                case (DeviceInfo.DeviceTypes.QUADMAX):
                    return SDKDataModel.DeviceType.QUADMAX;
                case (DeviceInfo.DeviceTypes.Falcon):
                    return SDKDataModel.DeviceType.Falcon;
                default:
                    return SDKDataModel.DeviceType.GC3;
            }
        }

        /// <summary>
        /// Determines the device model.
        /// </summary>
        /// <returns>The device model.</returns>
        /// <param name="deviceType">Device type.</param>
        public static FSS.ScreenAPI.Model DetermineDeviceModel(DeviceInfo.DeviceTypes deviceType)
        {
            // Several SDK types share one screen model: GC3, LaunchPro and GC3S give GC3, and GCQ
            // and QUADMAX give GCQuad. Unlike DetermineDeviceType, an unlisted type throws
            // ArgumentException.
            switch (deviceType)
            {
                case (DeviceInfo.DeviceTypes.GC2):
                    return FSS.ScreenAPI.Model.GC2;
                case (DeviceInfo.DeviceTypes.GCH):
                    return FSS.ScreenAPI.Model.GCH;
                case (DeviceInfo.DeviceTypes.Falcon):
                    return FSS.ScreenAPI.Model.Falcon;
                case (DeviceInfo.DeviceTypes.GC3):
                case (DeviceInfo.DeviceTypes.LaunchPro):
                case (DeviceInfo.DeviceTypes.GC3S):
                    return FSS.ScreenAPI.Model.GC3;
                case (DeviceInfo.DeviceTypes.LPi):
                    return FSS.ScreenAPI.Model.LPi;
                case (DeviceInfo.DeviceTypes.GCQ):
                case (DeviceInfo.DeviceTypes.QUADMAX):
                    return FSS.ScreenAPI.Model.GCQuad;
            }
            throw new ArgumentException(string.Format("Unexpected device type: {0}", deviceType));
        }

        /// <summary>
        /// Determines whether this instance is GC3 or PLM the specified deviceName.
        /// Note: This function is strictly used to evalute devices that claim to have screen impact data available to them.
        /// </summary>
        /// <returns><c>true</c> if this instance is GC3 or PLM the specified deviceName; otherwise, <c>false</c>.</returns>
        /// <param name="deviceName">Device name.</param>
        public static bool IsGC3OrPLM(string deviceName)
        {
            // Exact match on the PLM or GC3 names. A null or differently cased name gives false.
            if ((deviceName == PLMName) || (deviceName == GC3Name))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified deviceName is a GC Hawk.
        /// </summary>
        /// <returns><c>true</c> if the specified deviceName is a GC Hawk; otherwise, <c>false</c>.</returns>
        /// <param name="deviceName">Device name.</param>
        public static bool IsGCHawk(string deviceName)
        {
            // Matches either the plain or the hyphenated Hawk name, exactly.
            if ((deviceName == GCHawkName) || (deviceName == GCHawkAltName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified deviceName is a GC Quad.
        /// </summary>
        /// <returns><c>true</c> if the specified deviceName is a GC Quad; otherwise, <c>false</c>.</returns>
        /// <param name="deviceName">Device name.</param>
        public static bool IsGCQuad(string deviceName)
        {
            // Matches either the plain or the hyphenated Quad name, exactly.
            if ((deviceName == GCQuadName) || (deviceName == GCQuadAltName))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Determines whether the specified deviceName is a Falcon.
        /// </summary>
        /// <returns><c>true</c> if the specified deviceName is a Falcon; otherwise, <c>false</c>.</returns>
        /// <param name="deviceName">Device name.</param>
        public static bool IsFalcon(string deviceName)
        {
            if (deviceName == FalconName)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Determines whether there is a left hand connected devie.
        /// </summary>
        /// <returns><c>true</c> if this instance has left connected device; otherwise, <c>false</c>.</returns>
        public bool HasLeftConnectedDevice()
        {
            // Compares the two slots by reference. Example: left = A and right = null gives true.
            // Left = right = A gives false, because that is a dual device.
            object leftHanded = LeftDevice.DeviceObject;
            object rightHanded = RightDevice.DeviceObject;

            return leftHanded != null && (leftHanded != rightHanded);
        }
        /// <summary>
        /// Determines whether there is a right hand connected devie.
        /// </summary>
        /// <returns><c>true</c> if this instance has right connected device; otherwise, <c>false</c>.</returns>
        public bool HasRightConnectedDevice()
        {
            object leftHanded = LeftDevice.DeviceObject;
            object rightHanded = RightDevice.DeviceObject;

            // Mirrors HasLeftConnectedDevice: true only when the right slot is set and holds a
            // different object from the left slot.
            return rightHanded != null && (leftHanded != rightHanded);
        }
        /// <summary>
        /// Determines whether there is a dual hand connected devie.
        /// </summary>
        /// <returns><c>true</c> if this instance has dual connected device; otherwise, <c>false</c>.</returns>
        public bool HasDualConnectedDevice()
        {
            object leftHanded = LeftDevice.DeviceObject;
            object rightHanded = RightDevice.DeviceObject;

            // True only when both slots hold the same non-null object. This is the only case in
            // which GetConnectedDevice's dual branch is meant to be reached.
            return leftHanded != null && rightHanded != null && (leftHanded == rightHanded);
        }
        #endregion SDK Helper Functions

        #region SDK Asyncronous Helper Functions
        /// <summary>
        /// Sets the club tracking mode asynchronously.
        /// </summary>
        /// <param name="isClubModeEnabled">If set to <c>true</c> is club mode enabled.</param>
        static async Task SetClubTrackingModeAsync(bool isClubModeEnabled)
        {
            // A copy, since devices can connect or disconnect while a command is awaited.
            foreach (Device device in new List<Device>(_connectedDevices))
            {
                // Commands are awaited one device at a time. If one throws, the loop stops and the
                // returned task faults, so the devices after it don't get the command.
                await device.SetClubModeAsync(isClubModeEnabled);
            }
        }

        /// <summary>
        /// Sets the handedness asynchronously.
        /// </summary>
        /// <param name="isRightHanded">If set to <c>true</c> is right handed.</param>
        static async Task SetHandednessAsync(bool isRightHanded)
        {
            // Iterates a copy of the list, like SetClubTrackingModeAsync, and sends to each device
            // in turn.
            foreach (Device device in new List<Device>(_connectedDevices))
            {
                await device.SetHandednessAsync(isRightHanded);
            }
        }
        #endregion SDK Asyncronous Helper Functions

        #region Device Data Methods

        /// <summary>
        /// Sends the device logs.
        /// </summary>
        public void SendDeviceLogs()
        {
            sdk.SendDeviceLogs();
        }
        /// <summary>
        /// Handles the on impact.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="impactArgs">Impact arguments.</param>
        public void HandleOnImpact(object sender, ImpactArgs impactArgs)
        {
            // The SDK may call this from its own thread. Enqueue moves the work to the Unity main
            // thread when a dispatcher exists, and otherwise runs it inline.
            Enqueue(() => HandleOnImpactWork(sender, impactArgs));
        }

        /// <summary>
        /// Handles the on impact work.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="impactArgs">Impact arguments.</param>
        void HandleOnImpactWork(object sender, ImpactArgs impactArgs)
        {
            this._lastMessage = HandleOnImpactWorkText;
            Logger.Log(string.Format("Threading - HandleOnImpact - A-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));

            try
            { 
                // Drops an impact when the current shot Guid has no entry, which is the case
                // before any accepted launch.
                if (!IsCorrectShotID())
                {
                    return;
                }

                // Works on the entry of the current shot, which is the most recent accepted
                // launch.
                SDKDataModel.ProjectileData projectileData = _sdkDataModel.ProjectileDataDictionary[_sdkDataModel.CurrentShotGuid];
                projectileData.ImpactData = impactArgs.Data;

                // These locals refer to the objects held by projectileData, so setting spin on
                // them below changes the stored shot.
                ImpactData impactData = projectileData.ImpactData;
                BallLaunch ballLaunch = projectileData.BallLaunch;

                Logger.Log(1, string.Format("Threading - HandleOnImpact - B-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));

                //Cache first trajectory
                if (IsSpinDataAvailable(projectileData.Guid))
                {
                    // Spin arrived before the impact. SetSpin copies it onto the new impact data
                    // and the launch, and the trajectory is stored as FlightWithSpin.
                    SetSpin(projectileData); // sets balllaunch spin data
                    Logger.Log(1, string.Format("HandleOnImpact spinDataAvailable altimeterData == null = {0} {1}",
                                                _altimeterData == null, _whenAltimeterDataWasTaken));
                    if (_altimeterData != null)
                    {
                        Logger.Log(2, $"HandleOnImpact data | {_altimeterData}");
                    }
                    projectileData.FlightWithSpin = projectileData.FlightEquation.GetTrajectorySynchronous(ballLaunch, MaxBallPositionsToGenerate, -100);
                }
                else
                {
                    // No spin yet. Both the impact and the launch get a placeholder backspin, 3500
                    // rpm for the practice ball type and 500 rpm for any other, and the result is
                    // stored as FlightWithoutSpin. A later spin event computes FlightWithSpin.
                    if (_sdkDataModel.SelectedBallType == BallType.BALL_TYPE__PRACTICE)
                    {
                        impactData.BackSpinRpm = 3500;
                        ballLaunch.BackSpinRPM = 3500;
                    }
                    else
                    {
                        impactData.BackSpinRpm = 500;
                        ballLaunch.BackSpinRPM = 500;
                    }
                    Logger.Log(1, $"HandleOnImpact spinDataNotAvailable altimeterData == null = {_altimeterData == null} {_whenAltimeterDataWasTaken}");
                    if (_altimeterData != null)
                    {
                        Logger.Log(2, $"HandleOnImpact data | {_altimeterData}");
                    }
                    projectileData.FlightWithoutSpin = projectileData.FlightEquation.GetTrajectorySynchronous(ballLaunch, MaxBallPositionsToGenerate, -100);
                }

                // Writes the entry back under its Guid, so the dictionary holds the updated shot
                // whatever kind of type ProjectileData is.
                _sdkDataModel.ProjectileDataDictionary[projectileData.Guid] = projectileData;
                Logger.Log(1, string.Format("Threading - HandleOnImpact - C -  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
                // Invoked directly, because this work already runs where Enqueue placed it.
                OnScreenImpactCalculated?.Invoke(projectileData);

                Logger.Log(1, string.Format("Threading - HandleOnImpact - D -  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
            }
            catch( Exception ex)
            {
                // Any failure, including a missing dictionary entry, is logged and swallowed, and
                // OnScreenImpactCalculated is not raised for that impact.
                Debug.LogError(ex.ToString());
            }
            Logger.Log(1, string.Format("Threading - HandleOnBallLaunch - E-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
        }

        /// <summary>
        /// Handles the on ball launch.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        public void HandleOnBallLaunch(object sender, BallLaunchArgs args)
        {
            Logger.Log("BackgroundThread - HandleOnBallLaunchWork enqueue");
            // Queues the launch work through Enqueue, like the other device callbacks.
            Enqueue(() => HandleOnBallLaunchWork(sender, args));
        }

        /// <summary>
        /// Handles the on ball launch work.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        void HandleOnBallLaunchWork(object sender, BallLaunchArgs args)
        {
            // Raised synchronously, before the pipeline below is even built.
            _onPreShotLaunchSubject.OnNext(Unit.Default);

            // The work runs inside the Observable.Create subscribe function, which the empty
            // Subscribe at the end starts. DelayFrame and ObserveOnMainThread only act on the
            // single Unit it emits.
            Observable.Create<Unit>((observer) =>
            {
                this._lastMessage = HandleOnBallLaunchWorkText;
                Logger.Log(string.Format("Threading - HandleOnBallLaunch - A-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));

                try
                {
                    // Only proceed if we are accepting launches
                    if (!_sdkDataModel.IsAcceptingLaunches)
                    {
                        // A launch that is not accepted still completes the observer. No shot is
                        // created and CurrentShotGuid is unchanged, so later spin, club and impact
                        // events keep updating the previous shot.
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                        return Disposable.Empty;
                    }

                    _sdkDataModel.IsAcceptingLaunches = true;

                    //Calculate Ball Trajectory
                    _sdkDataModel.CurrentShotGuid = Guid.NewGuid();
                    // The new Guid becomes the current shot. Older entries stay in the dictionary
                    // but stop receiving spin, club and impact data.
                    var projectileData = new SDKDataModel.ProjectileData();
                    projectileData.Guid = _sdkDataModel.CurrentShotGuid;
                    projectileData.BallLaunch = args.Data;
                    // A default reading, which is kept for GC2 senders and replaced by
                    // _altimeterData for FSS.Device senders.
                    projectileData.AltimeterData = new AltimeterData();

                    FSS.FlightEquation fleq = new FSS.FlightEquation();
                    fleq.BallType = _sdkDataModel.SelectedBallType;
                    // The equation is stored on the shot, so the later spin and impact handlers
                    // reuse the same ball type and environment.
                    projectileData.FlightEquation = new SDKFlightEquationWrapper(fleq);

                    IFlightEquation flightEquation = projectileData.FlightEquation;

                    // At most one of the two is non-null. Both are null for a sender of any other
                    // type.
                    var (device, gc2Device) = CheckDevice(sender);

                    if (device != null)
                    {
                        projectileData.FSSDeviceType = DetermineDeviceType(device.DeviceType);
                        // Can be null when no reading is held. The flight equation then keeps its
                        // default environment.
                        projectileData.AltimeterData = _altimeterData;

                        if (_altimeterData != null)
                        {
                            // Converts the units for the equation. For example, 20 °C and 1013.25
                            // mbar become 68 °F and about 14.70 psi.
                            double tempF = ConvertTemperatureCToF(_altimeterData.TemperatureDegC);
                            double pressurePsi = ConvertPressureMbarToPSI(_altimeterData.PressureMbar);

                            flightEquation.SetEnvironment(0, 0, tempF, pressurePsi);

                            // Each reading serves one launch. The next status message from an
                            // FSS.Device fetches a new one, and launches before it arrives use the
                            // default environment.
                            _altimeterData = null;
                        }
                    }
                    else
                    {
                        // Any sender that is not an FSS.Device is recorded as a GC2 shot and gets
                        // no altimeter environment.
                        projectileData.FSSDeviceType = SDKDataModel.DeviceType.GC2;
                    }
                    // Stored before the screen API is called, so an impact handled afterwards
                    // finds the shot through IsCorrectShotID.
                    _sdkDataModel.ProjectileDataDictionary[this._sdkDataModel.CurrentShotGuid] = projectileData;

                    if (_sdkDataModel.IsUsingScreenImpact)
                    {
                        if (device != null)
                        {
                            // On this branch no trajectory is computed here. HandleOnImpactWork
                            // builds one when an impact arrives.
                            sdk.ScreenAPI.NewBallLaunch(device, args.Data);
                        }
                        else if (gc2Device != null)
                        {
                            // The GC2 path takes its handedness from the last status message, not
                            // from the device object.
                            sdk.ScreenAPI.NewGC2BallLaunch(args.Data, _sdkDataModel.IsDeviceRightHanded);
                        }
                    }
                    else
                    {
                        Logger.Log(1, string.Format("Threading - HandleOnBallLaunch - C-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
                        Logger.Log(2, $"HandleOnBallLaunch notUsingScreenImpact  altimeterData == null = {(_altimeterData == null)} {_whenAltimeterDataWasTaken}");                        
                        if (_altimeterData != null)
                        {
                            Logger.Log(3, $"HandleOnImpact data | {_altimeterData}");
                        }
                        // The trajectory is built from the launch data alone and stored as
                        // FlightWithoutSpin. HandleOnSpinDataWork later adds FlightWithSpin.
                        projectileData.FlightWithoutSpin = flightEquation.GetTrajectorySynchronous(args.Data, MaxBallPositionsToGenerate, -100);
                        Logger.Log(1, string.Format("Threading - HandleOnBallLaunch - D-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
                        // Posted through UnityMainThreadDispatcher.Instance() directly. Unlike
                        // Enqueue, this has no inline fallback when no dispatcher exists.
                        UnityMainThreadDispatcher.Instance().Enqueue(() => { OnBallLaunchCalculated?.Invoke(projectileData); });
                        Logger.Log(1, string.Format("Threading - HandleOnBallLaunch - E-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
                    }

                    // The launch data is logged as JSON for every launch that gets this far, on
                    // either branch.
                    Logger.Log(2, "BALL LAUNCH DATA: " + JsonConvert.SerializeObject(projectileData.BallLaunch));
                }
                catch (Exception e)
                {
                    // Errors are logged and the observer still completes below, so the pipeline
                    // always ends.
                    Debug.LogError(e.ToString());
                    Logger.Log(2, string.Format("Threading - HandleOnBallLaunch - F-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
                }

                observer.OnNext(Unit.Default);
                observer.OnCompleted();
                return Disposable.Empty;
            }).
            DelayFrame(DelayFrameCountForBallLaunch)
            .ObserveOnMainThread().Subscribe();
        }

        /// <summary>
        /// Handles the on spin data.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        public void HandleOnSpinData(object sender, SpinDataArgs args)
        { 
            Logger.Log("BackgroundThread - HandleOnSpinDataWork enqueue");
            // Queues the spin work through Enqueue, like the other device callbacks.
            Enqueue(() => HandleOnSpinDataWork(sender, args));
        }

        /// <summary>
        /// Handles the on spin data work.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        void HandleOnSpinDataWork(object sender, SpinDataArgs args)
        {
            this._lastMessage = HandleOnSpinDataWorkText;
            Logger.Log(string.Format("Threading - HandleOnSpinData - A-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
            try
            { 
                // Only proceed if the shot ID matches what we are expecting
                if (!IsCorrectShotID())
                {
                    return;
                }

                // Calculate Ball Trajectory
                SDKDataModel.ProjectileData projectileData = _sdkDataModel.ProjectileDataDictionary[this._sdkDataModel.CurrentShotGuid];
                // The spin is stored on the current shot first, because SetSpin reads it from
                // projectileData.SpinData and copies it onto the launch, and onto the impact when
                // one exists.
                projectileData.SpinData = args.Data;
                SetSpin(projectileData);
                BallLaunch ballLaunch = projectileData.BallLaunch;
                Logger.Log(1, $"onSpinData altimeterData == null = {_altimeterData == null} {_whenAltimeterDataWasTaken}");
                if (_altimeterData != null)
                {
                    Logger.Log(1, $"HandleOnImpact data | {_altimeterData}");
                }
                // Recomputed from the launch with its spin now set. This replaces any
                // FlightWithSpin that an earlier impact produced.
                projectileData.FlightWithSpin = projectileData.FlightEquation.GetTrajectorySynchronous(ballLaunch, MaxBallPositionsToGenerate, -100);
                _sdkDataModel.ProjectileDataDictionary[projectileData.Guid] = projectileData;
                // Raised after the entry is written back, so handlers that read the dictionary see
                // the spin.
                OnSpinDataCalculated?.Invoke(projectileData);
                Logger.Log(2, "SPIN DATA: " + JsonConvert.SerializeObject(projectileData.SpinData));
                Logger.Log(1, string.Format("Threading - HandleOnSpinData - B-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
            }
            catch( Exception e)
            {
                Debug.LogError(e.ToString());
            }
            Logger.Log(1, string.Format("Threading - HandleOnSpinData - C-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
        }

        /// <summary>
        /// Handles the on club data.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        public void HandleOnClubData(object sender, ClubDataArgs args)
        {
            Logger.Log("BackgroundThread - HandleOnClubDataWork enqueue");
            // Queues the club work through Enqueue, like the other device callbacks.
            Enqueue(() => HandleOnClubDataWork(sender, args));
        }

        /// <summary>
        /// Handles the on club data work.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        void HandleOnClubDataWork(object sender, ClubDataArgs args)
        {
            this._lastMessage = HandleOnClubDataWorkText;
            Logger.Log(string.Format("Threading - HandleOnClubData - A-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
            try
            { 
                // Only proceed if the shot ID matches what we are expecting
                if (!IsCorrectShotID())
                {
                    return;
                }

                // Club data only attaches to the current shot. No trajectory is recomputed from
                // it.
                SDKDataModel.ProjectileData projectileData = _sdkDataModel.ProjectileDataDictionary[this._sdkDataModel.CurrentShotGuid];
                projectileData.ClubData = args.Data;
                _sdkDataModel.ProjectileDataDictionary[projectileData.Guid] = projectileData;
                OnClubDataCalculated?.Invoke(projectileData);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
            Logger.Log(1, string.Format("Threading - HandleOnClubData - B-  {0}", System.Threading.Thread.CurrentThread.ManagedThreadId));
        }

        /// <summary>
        /// Handles the on putt ball data.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        public void HandleOnPuttBallData(object sender, PuttBallDataArgs args)
        {
        }

        /// <summary>
        /// Handles the on put ball launch.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        public void HandleOnPutBallLaunch(object sender, PuttBallLaunchArgs args)
        {
        }

        /// <summary>
        /// Handles the on putt down swing data.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        public void HandleOnPuttDownSwingData(object sender, PuttDownSwingDataArgs args)
        {
        }
        #endregion Device Data Methods
        #region ConnectedDevice Status Methods
        /// <summary>
        /// Updates the club mode status reported by the device.
        /// </summary>
        /// <param name="ballClubMode">Ball club mode.</param>
        public static void UpdateClubModeStatusDeviceToApp(StatusData.ClubMode ballClubMode)
        {
            // Acts only when the mode changes. DRIVER maps to true and every other mode to false.
            // The subject is pushed first, then the static Action is raised.
            if ((ballClubMode != _ballClubMode))
            {
                _ballClubMode = ballClubMode;
                bool isBallClubMode = (ballClubMode == StatusData.ClubMode.DRIVER ? true : false);
                _onClubModeStatusUpdateSubject.OnNext(isBallClubMode);
                if (OnClubModeStatusReceived != null)
                {
                    OnClubModeStatusReceived(isBallClubMode);
                }
            }
        }

        /// <summary>
        /// Updates the club mode status asyncronously.
        /// </summary>
        /// <param name="ballClubMode">Ball club mode.</param>
        public static async Task UpdateClubModeStatusAppToDeviceAsync(StatusData.ClubMode ballClubMode)
        {
            // Updates the static state and the subject before any device command is awaited, so
            // subscribers see the new mode even if a command then throws. OnClubModeStatusReceived
            // is raised only after every device has been sent the mode.
            if ((ballClubMode != _ballClubMode))
            {
                _ballClubMode = ballClubMode;
                bool isBallClubMode = (ballClubMode == StatusData.ClubMode.DRIVER ? true : false);
                _onClubModeStatusUpdateSubject.OnNext(isBallClubMode);
                await SDKFacade.SetClubTrackingModeAsync(isBallClubMode);
                if (OnClubModeStatusReceived != null)
                {
                    OnClubModeStatusReceived(isBallClubMode);
                }
            }
        }
        #endregion ConnectedDevice Status Methods

        #region ConnectedDevice Application Status Methods
        public static async Task UpdateSetHandednessStatusAsync(StatusData.ShotDirection shotDirection)
        {
            // RIGHT maps to true, and any other direction sends false to every connected device.
            await SDKFacade.SetHandednessAsync(shotDirection == StatusData.ShotDirection.RIGHT ? true : false);
        }
        #endregion ConnectedDevice Application Status Methods

        #region FSS.Device Event Handlers
        public void HandleOnStatusData(object sender, FSS.StatusDataArgs args)
        {
            Logger.Log("BackgroundThread - HandleOnStatusData enqueue");
            Enqueue(() => HandleOnStatusDataWork(sender, args));
        }

        void HandleOnStatusDataWork(object sender, FSS.StatusDataArgs args)
        {
            // The exception is not caught in this method, so it propagates to whatever runs the
            // queued action.
            if (sender == null || args == null)
            {
                throw new ArgumentNullException("HandleOnStatusDataWork should not receive null arguments.");
            }

            this._lastMessage = HandleOnStatusDataWorkText;
            StatusData data = args.Data;
            // A status message can change club mode, and when it does the subject and
            // OnClubModeStatusReceived fire without any command being sent back to the devices.
            SDKFacade.UpdateClubModeStatusDeviceToApp(data.BallClubMode);

            this._sdkDataModel.IsDeviceRightHanded = data.Handedness == StatusData.ShotDirection.RIGHT;

            // Raised before the sender type is checked, so an unsupported sender still reaches
            // listeners before the exception below.
            OnStatusDataRecieved?.Invoke(sender, data);

            if (sender is Device device)
            {
                // Fetches a reading only when none is held. Together with the clearing in
                // HandleOnBallLaunchWork, this gives one fresh reading for each launch.
                if (_altimeterData == null)
                {
                    HandleDeviceAltimeterSetup(device);
                }
                
                this._sdkDataModel.LastStatusDeviceModel = SDKFacade.DetermineDeviceModel(device.DeviceType);
            }
            else if (sender is GC2.GC2Device)
            {
                this._sdkDataModel.LastStatusDeviceModel = FSS.ScreenAPI.Model.GC2;
            }
            else
            {
                throw new NotSupportedException(string.Format("Unable to connect to this device: {0}", sender));
            }

            // The null-conditional makes a null list count as empty. Only the first ball is
            // forwarded.
            if (data.Balls?.Count > 0)
            {
                OnHitZoneDataRecieved?.Invoke(data.Balls[0]);
            }            
        }

        public void HandleOnConnect(object sender, EventArgs args)
        {
            Logger.Log("BackgroundThread - HandleOnConnectWork enqueue");
            Enqueue(() => HandleOnConnectWork(sender, args));
        }

        // Handlers
        /// <summary>
        /// Handles the on device assert data.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        public void HandleOnDeviceAssertData(object sender, FSS.DeviceAssertDataArgs args)
        {
            // Logged at once on the calling thread. Only the forwarding to
            // OnHandleOnDeviceAssertData waits for the dispatcher.
            var data = args.Data;
            string deviceAssertString = data.DeviceAssertString;
            string deviceAssertEndUserString = data.DeviceAssertEndUserString;

            Logger.Log(string.Format("    data: {0}", data));
            Logger.Log("    deviceAssertString: " + deviceAssertString);
            Logger.Log("    deviceAssertEndUserString: " + deviceAssertEndUserString);

            this.Enqueue(() => this.HandleOnDeviceAssertDataWork(sender, args));
        }

        private void HandleOnDeviceAssertDataWork(object sender, FSS.DeviceAssertDataArgs args)
        {
            this.OnHandleOnDeviceAssertData?.Invoke(args);
        }


        /// <summary>
        /// Instance() can throw when no dispatcher is available. That case is caught and treated as
        /// null, so the action runs inline on the calling thread.
        /// </summary>
        private void Enqueue(Action action)
        {
            UnityMainThreadDispatcher mainDispatch;
            try
            {
                mainDispatch = UnityMainThreadDispatcher.Instance();
            }
            catch
            {
                mainDispatch = null;
            }

            if (mainDispatch != null)
            {
                mainDispatch.Enqueue(action);
                return;
            }

            // Default to non-threaded behavior
            action?.Invoke();
        }


        /// <summary>
        /// Handles the on connect work.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        void HandleOnConnectWork(object sender, EventArgs args)
        {
            // Like HandleOnStatusDataWork, this throws out of the queued action instead of
            // logging.
            if (sender == null)
            {
                throw new ArgumentNullException("HandleOnConnectWork should not receive a null sender argument.");
            }

            this._lastMessage = HandleOnConnectWorkText;

            // For an FSS.Device the order is: set the model, raise OnDeviceConnected, add the
            // device to the list, report the count, start the club-mode setup, read the altimeter,
            // then raise the device's current status.
            if (sender is FSS.Device device)
            {
                this._sdkDataModel.LastStatusDeviceModel = SDKFacade.DetermineDeviceModel(device.DeviceType);

                var connectedDevice = new SDKDataModel.FSSDeviceInfo(device);
                OnDeviceConnected?.Invoke(connectedDevice);
                // The count passed on is the list size after the add. For example, a second device
                // gives 2.
                _connectedDevices.Add(device);
                OnDeviceConnectionEvent?.Invoke(_connectedDevices.Count);
                // This is async void and not awaited. It runs to its first await, and the steps
                // below continue while the club-mode commands are still in flight.
                HandleDeviceClubModeSetupAsync(connectedDevice);
                // Reads the altimeter on every connect and replaces any reading already held.
                HandleDeviceAltimeterSetup(device);
                // GetStatus(false) is raised straight to listeners without passing through
                // HandleOnStatusDataWork, so it does not update club mode, handedness or the hit
                // zone.
                OnStatusDataRecieved?.Invoke(sender, device.GetStatus(false));
            }
            else if (sender is GC2.GC2Device)
            {
                this._sdkDataModel.LastStatusDeviceModel = FSS.ScreenAPI.Model.GC2;

                // GC2 info is looked up by serial in the stored left, right or dual slots. If no
                // slot matches yet, the default FSSDeviceInfo is passed.
                OnDeviceConnected?.Invoke(this.FetchConnectedDeviceInfo(sender));
            }
            else
            {
                throw new NotSupportedException(string.Format("Unable to connect to this device: {0}", sender));
            }
        }

        /// <summary>
        /// Handles the on disconnect.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        public void HandleOnDisconnect(object sender, EventArgs args)
        {
            Logger.Log("BackgroundThread - HandleOnDisconnectWork enqueue");
            Enqueue(() => HandleOnDisconnectWork(sender, args));
        }

        void HandleOnDisconnectWork(object sender, EventArgs args)
        {
            this._lastMessage = HandleOnDisconnectWorkText;

            try
            {
                // Listeners are told before the list changes.
                OnDeviceDisconnected?.Invoke(sender, args);

                // The as cast gives null for a GC2 sender. Remove then finds nothing and the list
                // stays the same, though the count event is still raised.
                _connectedDevices.Remove(sender as FSS.Device); //We need to manually remove the disconnected device
                OnDeviceConnectionEvent?.Invoke(_connectedDevices.Count);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        #endregion FSS.Device Event Handlers

        #region SDK Device/Connection Methods

        /// <summary>
        /// Searches for devices
        /// </summary>
        /// <returns>The for devices.</returns>
        public async Task<List<FSS.Device>> SearchForDevices()
        {
            // A new CancellationToken can never be cancelled. ConfigureAwait(false) means the
            // caller's continuation may not resume on the Unity main thread.
            return await this.sdk.SearchForDevices(new CancellationToken()).ConfigureAwait(false);
        }

        /// <summary>
        /// Searches for devices.
        /// </summary>
        /// <returns>The for devices.</returns>
        public async Task<List<GC2.GC2Device>> SearchForDevicesGC2()
        {
            // GC2 devices are searched through the separate GC2 SDK.
            return await this._sdkGC2.SearchForDevices();
        }


        /// <summary>
        /// Connects the device.
        /// </summary>
        /// <returns>The device.</returns>
        /// <param name="fssDeviceInfo">Device info.</param>
        public async Task<(bool deviceConnected, SDKDataModel.FSSDeviceInfo fssDeviceInfo)> ConnectDevice(SDKDataModel.FSSDeviceInfo fssDeviceInfo)
        {
            // The connect result comes from the SDK. Connection events still arrive separately
            // through HandleOnConnect.
            bool connectSuccess = await sdk.ConnectDeviceAsync(fssDeviceInfo.DeviceObject);

            // Update bluetooth devices to account for a changed mac address
            if (connectSuccess && (fssDeviceInfo.DeviceObject as FSS.Device).ConnectionType == FSS.ConnectionType.BLUETOOTH)
            {
                Zenlanix.Tools.Logger.Log("SDKFacade - Setting new serial to bluetooth - old = " + fssDeviceInfo.DeviceSerial 
                                          + ", new = " + (fssDeviceInfo.DeviceObject as FSS.Device).Serial);
                // The update is made on the parameter and returned in the tuple, so callers must
                // use the returned info to see the new serial.
                fssDeviceInfo.DeviceSerial = (fssDeviceInfo.DeviceObject as FSS.Device).Serial;
            }

            return (connectSuccess, fssDeviceInfo);
        }

        /// <summary>
        /// Connects the device - GC2
        /// </summary>
        /// <returns>The device.</returns>
        /// <param name="fssDeviceInfo">Device info.</param>
        public bool ConnectDeviceGC2(SDKDataModel.FSSDeviceInfo fssDeviceInfo)
        {
            // GC2 connection is synchronous and goes through the separate GC2 SDK.
            return this._sdkGC2.ConnectDevice(fssDeviceInfo.DeviceObject);
        }

        /// <summary>
        /// Disconnects the device.
        /// </summary>
        /// <param name="fssDeviceInfo">Device info.</param>
        public void DisconnectDevice(SDKDataModel.FSSDeviceInfo fssDeviceInfo)
        {
            sdk.DisconnectDevice(fssDeviceInfo.DeviceObject);
        }
        /// <summary>
        ///Disconnects the device - GC2.
        /// </summary>
        /// <param name="fssDeviceInfo">Device info.</param>
        public void DisconnectDeviceGC2(SDKDataModel.FSSDeviceInfo fssDeviceInfo)
        {
            this._sdkGC2.DisconnectDevice(fssDeviceInfo.DeviceObject);
        }
        #endregion SDK Device/Connection Methods
        #region SDK ShotProcesser Helper
        /// <summary>
        /// Checks the type of the device.
        /// </summary>
        /// <returns>The device.</returns>
        /// <param name="sender">Sender.</param>
        private (FSS.Device device, GC2.GC2Device gc2Device) CheckDevice(object sender)
        {
            // Splits an untyped sender into the two supported device kinds. Both stay null for any
            // other type.
            FSS.Device device = null;
            GC2.GC2Device gc2Device = null;

            if (sender is FSS.Device)
            {
                device = (FSS.Device)sender;
            }
            else if (sender is GC2.GC2Device)
            {
                gc2Device = (GC2.GC2Device)sender;
            }

            return (device, gc2Device);
        }

        /// <summary>
        /// Sets the spin.
        /// </summary>
        /// <param name="projectileData">projectile data.</param>
        private void SetSpin(SDKDataModel.ProjectileData projectileData)
        {
            // SpinData is read without a null check, so callers set or check it first. The impact
            // data and the launch are checked separately, so spin can arrive before or after the
            // impact.
            SpinData spinData = projectileData.SpinData;

            float backSpinRPM = spinData.BackSpinRPM;
            float sideSpinRPM = spinData.SideSpinRPM;
            float rifleAxisDeg = spinData.RifleAxisDeg;

            ImpactData impactData = projectileData.ImpactData;

            BallLaunch ballLaunch = projectileData.BallLaunch;

            if (impactData != null)
            {
                impactData.BackSpinRpm = backSpinRPM;
                impactData.SideSpinRpm = sideSpinRPM;
                impactData.RifleAxisDeg = rifleAxisDeg;
            }
            if (ballLaunch != null)
            {
                ballLaunch.BackSpinRPM = backSpinRPM;
                ballLaunch.SideSpinRPM = sideSpinRPM;
                ballLaunch.RifleAxisDeg = rifleAxisDeg;
            }
            
        }

        /// <summary>
        /// Determines whether spin data is available for the specified shot.
        /// </summary>
        /// <returns><c>true</c> if spin data is available for the specified shot; otherwise, <c>false</c>.</returns>
        /// <param name="guid">Shot identifier.</param>
        private bool IsSpinDataAvailable(Guid guid)
        {
            // An unknown Guid counts as having no spin, the same as a shot whose SpinData is null.
            if (!_sdkDataModel.ProjectileDataDictionary.ContainsKey(guid))
            {
                return false;
            }
            else if (_sdkDataModel.ProjectileDataDictionary[guid].SpinData != null)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Determines whether this instance is screen impact data valid the specified impactData.
        /// </summary>
        /// <returns><c>true</c> if this instance is screen impact data valid the specified impactData; otherwise, <c>false</c>.</returns>
        /// <param name="impactData">Impact data.</param>
        private bool IsScreenImpactDataValid(ImpactData impactData)
        {
            // True only for non-null impact data whose screen impact is above ground.
            if (impactData == null)
            {
                return false;
            }

            if (impactData.ImpactScreenAboveGround)
            {
                return true;
            }

            return false;
        }

        // Private Methods
        private bool IsCorrectShotID()
        {
            // Only checks that the current Guid has an entry. It cannot tell which launch a late
            // spin, club or impact event belongs to.
            if (this._sdkDataModel.ProjectileDataDictionary.ContainsKey(_sdkDataModel.CurrentShotGuid))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fetches the connected device info.
        /// </summary>
        /// <returns>The connected device info.</returns>
        /// <param name="sender">Sender.</param>
        private SDKDataModel.FSSDeviceInfo FetchConnectedDeviceInfo(object sender)
        {
            // Matches by serial across the live slots and returns the first match. A sender that
            // matches no slot, or is of an unknown type, gets the default FSSDeviceInfo.
            var device = sender as FSS.Device;
            if (device != null)
            {
                foreach (var connectionType in GetLiveConnectionTypes())
                {
                    var connectedDevice = GetConnectedDevice(connectionType);
                    if (connectedDevice.DeviceSerial == device.Serial)
                    {
                        return connectedDevice;
                    }
                }
            }
            else // GC2Device
            {
                var gc2Device = sender as GC2.GC2Device;
                if (gc2Device != null)
                {
                    foreach (var connectionType in GetLiveConnectionTypes())
                    {
                        var connectedDevice = GetConnectedDevice(connectionType);
                        if (connectedDevice.DeviceSerial == gc2Device.Serial)
                        {
                            return connectedDevice;
                        }
                    }
                }
            }

            return default(SDKDataModel.FSSDeviceInfo);
        }

        /// <summary>
        /// Gets the live connection types.
        /// </summary>
        private List<SDKDataModel.ConnectionType> GetLiveConnectionTypes()
        {
            // Checked in the order dual, left, right. Dual excludes left and right, because those
            // require two different objects, so the list is either [dual] or some of [left,
            // right].
            var connectionTypes = new List<SDKDataModel.ConnectionType>();
            if ( HasConnectedDevice(SDKDataModel.ConnectionType.dual) ) { connectionTypes.Add(SDKDataModel.ConnectionType.dual); }
            if ( HasConnectedDevice(SDKDataModel.ConnectionType.left) ) { connectionTypes.Add(SDKDataModel.ConnectionType.left); }
            if ( HasConnectedDevice(SDKDataModel.ConnectionType.right) ) { connectionTypes.Add(SDKDataModel.ConnectionType.right); }
            return connectionTypes;
        }

        /// <summary>
        /// Whether or not a device of the given connection type is connected.
        /// </summary>
        /// <returns><c>true</c> if this instance has connected device the specified ConnectionType; otherwise, <c>false</c>.</returns>
        /// <param name="ConnectionType">Connection type.</param>
        private bool HasConnectedDevice(SDKDataModel.ConnectionType ConnectionType)
        {
            // Any value outside the three members throws.
            switch (ConnectionType)
            {
                case (SDKDataModel.ConnectionType.left):
                    {
                        return HasLeftConnectedDevice();
                    }
                case (SDKDataModel.ConnectionType.right):
                    {
                        return HasRightConnectedDevice();
                    }
                case (SDKDataModel.ConnectionType.dual):
                    {
                        return HasDualConnectedDevice();
                    }
                default:
                    throw new ArgumentException("ConnectionType was set to an invalid enumeration");
            }
        }

        /// <summary>
        /// Gets the connected device of the given connection type.
        /// </summary>
        /// <returns>The connected device.</returns>
        /// <param name="ConnectionType">Connection type.</param>
        private SDKDataModel.FSSDeviceInfo GetConnectedDevice(SDKDataModel.ConnectionType ConnectionType)
        {
            // Dual returns LeftDevice, because in that case both slots hold the same device.
            switch (ConnectionType)
            {
                case (SDKDataModel.ConnectionType.left):
                    {
                        return LeftDevice;
                    }
                case (SDKDataModel.ConnectionType.right):
                    {
                        return RightDevice;
                    }
                case (SDKDataModel.ConnectionType.dual):
                    {
                        return LeftDevice;
                    }
                default:
                    throw new ArgumentOutOfRangeException("ConnectionType passed in " + ConnectionType.ToString() + " was not recognized!");
            }
        }

        /// <summary>
        /// Used to rebuild a stored shot. The work runs when the observable is subscribed, and its
        /// result is observed on the main thread.
        /// </summary>
        public IObservable<IShot> SetShotData(IShot shot)
        {
            // Observable to register when flight equation request is complete
            return Observable.Create<IShot>((observer) =>
            {
                // A shot that already has positions is emitted unchanged without any calculation.
                if (shot.ProjectilePositions == null || shot.ProjectilePositions.Count == 0)
                {
                    // A standalone ProjectileData built only from the shot. It has no Guid and is
                    // never added to the model's dictionary, so it does not affect the current
                    // live shot.
                    var projectileData = new SDKDataModel.ProjectileData
                    {
                        BallLaunch = BallLaunchProjectileDataFromShot(shot),
                        ClubData = ClubProjectileDataFromShot(shot),
                        SpinData = SpinProjectileDataFromShot(shot),
                        AltimeterData = AltimeterProjectileDataFromShot(shot)
                    };

                    FSS.FlightEquation fleq = new FSS.FlightEquation();
                    // Checks the shot's own altimeter data, because projectileData.AltimeterData
                    // is never null. Without a reading, the equation keeps its default
                    // environment.
                    if (shot.AltimeterData != null)
                    {
                        double tempF = ConvertTemperatureCToF(projectileData.AltimeterData.TemperatureDegC);
                        double pressurePsi = ConvertPressureMbarToPSI(projectileData.AltimeterData.PressureMbar);
                        fleq.SetEnvironment(0, 0, tempF, pressurePsi, 70);
                    }
                    projectileData.FlightEquation = new SDKFlightEquationWrapper(fleq);

                    //Cache first trajectory
                    projectileData.FlightWithSpin = projectileData.FlightEquation.GetTrajectorySynchronous(projectileData.BallLaunch, MaxBallPositionsToGenerate, -100);

                    (List<Vector3> positions, List<Vector3> velocities, Vector3 offset) = CoreServiceLocator.Instance.ShotProcessingSystem.flightProcessor.ProcessFlight(projectileData);

                    // The results are written straight onto the shot passed in, so the caller's
                    // object is changed.
                    shot.ProjectilePositions = positions.ToSerizableVector3();
                    shot.ProjectileVelocities = velocities.ToSerizableVector3();
                    shot.ImpactOffset = (SerializableVector3)offset;
                }
                // Emits the same shot instance, whether it was filled in or skipped.
                observer.OnNext(shot);
                observer.OnCompleted();

                // Disposing the subscription has no effect, because the work has already finished.
                return Disposable.Empty;
            }).ObserveOnMainThread();
        }

        /// <summary>
        /// Does the same calculation as SetShotData, but posts it to the main-thread dispatcher and
        /// gives no completion signal, so callers can't tell when the positions are set.
        /// </summary>
        public void SetShotVectorPositions(IShot shot)
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                if (shot.ProjectilePositions == null || shot.ProjectilePositions.Count == 0)
                {
                    var projectileData = new SDKDataModel.ProjectileData
                    {
                        BallLaunch = BallLaunchProjectileDataFromShot(shot),
                        ClubData = ClubProjectileDataFromShot(shot),
                        SpinData = SpinProjectileDataFromShot(shot),
                        AltimeterData = AltimeterProjectileDataFromShot(shot)
                    };

                    FSS.FlightEquation fleq = new FSS.FlightEquation();
                    if (shot.AltimeterData != null)
                    {
                        double tempF = ConvertTemperatureCToF(projectileData.AltimeterData.TemperatureDegC);
                        double pressurePsi = ConvertPressureMbarToPSI(projectileData.AltimeterData.PressureMbar);
                        fleq.SetEnvironment(0, 0, tempF, pressurePsi, 70);
                    }
                    projectileData.FlightEquation = new SDKFlightEquationWrapper(fleq);

                    //Cache first trajectory
                    projectileData.FlightWithSpin = projectileData.FlightEquation.GetTrajectorySynchronous(projectileData.BallLaunch, MaxBallPositionsToGenerate, -100);

                    (List<Vector3> positions, List<Vector3> velocities, Vector3 offset) = CoreServiceLocator.Instance.ShotProcessingSystem.flightProcessor.ProcessFlight(projectileData);

                    shot.ProjectilePositions = positions.ToSerizableVector3();
                    shot.ProjectileVelocities = velocities.ToSerizableVector3();
                    shot.ImpactOffset = (SerializableVector3)offset;
                }
            });
        }

        private BallLaunch BallLaunchProjectileDataFromShot(IShot shot)
        {
            // Any field not set here keeps the default of a new BallLaunch. That includes spin
            // when the shot has no BallData.
            var ballLaunchProjectileData = new BallLaunch();
            if (shot.BallData != null)
            {
                // Converts m/s to mph. For example, 70 m/s × 2.23694 ≈ 156.6 mph.
                ballLaunchProjectileData.BallSpeedMPH = shot.BallData.BallSpeed_MS * 2.23694F;
                ballLaunchProjectileData.LaunchAngleDeg = shot.BallData.Elevation_DEG;
                ballLaunchProjectileData.AzimuthDeg = shot.BallData.Azimuth_DEG;
                ballLaunchProjectileData.BackSpinRPM = shot.BallData.BackSpin_RPM;
                ballLaunchProjectileData.SideSpinRPM = shot.BallData.SideSpin_RPM;
            }

            // Every rebuilt shot gets this same fixed start position, whether or not it has
            // BallData.
            ballLaunchProjectileData.WorldStartXmm = -433F;
            ballLaunchProjectileData.WorldStartYmm = 25F;
            ballLaunchProjectileData.WorldStartZmm = -593F;

            return ballLaunchProjectileData;
        }

        /// <summary>
        /// Always returns an object, never null. Without stored altimeter data its fields keep
        /// their defaults, and the callers keep the flight equation's default environment.
        /// </summary>
        private AltimeterData AltimeterProjectileDataFromShot(IShot shot)
        {
            var altimeterProjectileData = new AltimeterData();
            if (shot.AltimeterData != null)
            {
                altimeterProjectileData.AltitudeFt = shot.AltimeterData.AltitudeFt;
                altimeterProjectileData.PressureMbar = shot.AltimeterData.PressureMbar;
                altimeterProjectileData.TemperatureDegC = shot.AltimeterData.TemperatureDegC;
            }
            return altimeterProjectileData;
        }

        private SpinData SpinProjectileDataFromShot(IShot shot)
        {
            // Only back and side spin are copied. The other SpinData fields keep their defaults.
            var spinProjectileData = new SpinData();
            if (shot.BallData != null)
            {
                spinProjectileData.BackSpinRPM = shot.BallData.BackSpin_RPM;
                spinProjectileData.SideSpinRPM = shot.BallData.SideSpin_RPM;
            }
            return spinProjectileData;
        }

        private ClubData ClubProjectileDataFromShot(IShot shot)
        {
            // Returns default club data when the shot has none.
            var clubProjectileData = new ClubData();
            if (shot.ClubData != null)
            {
                // Both speeds convert m/s to mph with the same factor as the ball speed. For
                // example, 45 m/s becomes about 100.7 mph.
                clubProjectileData.ClubSpeedMPH = shot.ClubData.ClubSpeed_MS * 2.23694F;
                clubProjectileData.ClubSpeedAtImpactMPH = shot.ClubData.ClubSpeedAtImpact_MS * 2.23694F;
                clubProjectileData.VerticalPathDeg = shot.ClubData.AngleOfAttack_DEG;
                clubProjectileData.HorizontalPathDeg = shot.ClubData.ClubPath_DEG;
                clubProjectileData.FaceAngleDeg = shot.ClubData.FaceToTarget_DEG;
                clubProjectileData.LieDeg = shot.ClubData.Lie_DEG;
                clubProjectileData.LoftDeg = shot.ClubData.Loft_DEG;
                clubProjectileData.HorizontalImpact_mm = shot.ClubData.FaceImpactHorizontal_MM;
                clubProjectileData.VerticalImpact_mm = shot.ClubData.FaceImpactVertical_MM;
                clubProjectileData.FAxisDeg = shot.ClubData.FAxis_DEG;
                clubProjectileData.EffectiveLoftDeg = shot.ClubData.Efficiency;
                clubProjectileData.ClosingRateDegSec = shot.ClubData.ClosureRate_DEGS;
            };
            return clubProjectileData;
        }

        /// <summary>
        /// Converts pressure in mbar TO pressure in psi.
        /// </summary>
        /// <returns>The pressure TO PSI.</returns>
        /// <param name="pressureMbar">Pressure mbar.</param>
        private double ConvertPressureMbarToPSI(float pressureMbar)
        {
            // Example: 1000 mbar / 68.948 ≈ 14.50 psi.
            return pressureMbar / MbarToPSIConvertion;
        }

        /// <summary>
        /// Converts temperature in Celcius to temperature in Fahrenheit.
        /// </summary>
        /// <returns>The temperatureTO F.</returns>
        /// <param name="temperatureC">Temperature c.</param>
        private double ConvertTemperatureCToF(float temperatureC)
        {
            // Example: 25 °C × 9/5 + 32 = 77 °F.
            return (temperatureC * (9d / 5d)) + 32d;
        }

        /// <summary>
        /// Called without an await from HandleOnConnectWork, so its commands run after connect
        /// handling has moved on.
        /// </summary>
        private async void HandleDeviceClubModeSetupAsync(SDKDataModel.FSSDeviceInfo deviceInfo)
        {
            // Hawk Light's club mode should stay setup to be club mode            
            if ( deviceInfo.FSSDeviceType == SDKDataModel.DeviceType.GCH 
                || (deviceInfo.FSSDeviceType == SDKDataModel.DeviceType.Falcon) )
            {
                // Had to try catch because setclubmode can fail on device that are low on battery
                try
                {
                    Logger.Log(1, "HandleOnConnect - pre SetClubMode");
                    // Sends DRIVER only if the shared club mode is not already DRIVER.
                    // UpdateClubModeStatusAppToDeviceAsync skips unchanged modes, so a second GCH
                    // or Falcon connected while in DRIVER gets no command from here.
                    await SDKFacade.UpdateClubModeStatusAppToDeviceAsync(StatusData.ClubMode.DRIVER);
                    Logger.Log(1, "HandleOnConnect - post OnDeviceConnected - success");
                }                               
                catch (Exception e)
                {
                    Logger.Log(2, "HandleOnConnect - post OnDeviceConnected - error " + e.Message);
                }               
            }
            else // Other devices should setup their club mode based on the current status
            {
                // Mirrors the device's own reported mode into the shared state. If it equals the
                // current shared mode nothing is sent. Otherwise the mode is sent to every
                // connected device, which brings them all in line with the newcomer.
                await SDKFacade.UpdateClubModeStatusAppToDeviceAsync((deviceInfo.DeviceObject as Device).GetStatus(false).BallClubMode);
            }                   
        }

        /// <summary>
        /// Shared by connect handling and by status messages that arrive with no reading held. A
        /// null device does nothing.
        /// </summary>
        private void HandleDeviceAltimeterSetup(FSS.Device device)
        {
            // Getting altimeter after onConnect
            if (device != null)
            {
                Logger.Log("HandleDeviceAltimeterSetup - pre GetAltimeter");
                try 
                {
                    // Replaces any held reading. The launch handler uses it once and then clears
                    // it.
                    _altimeterData = device.GetAltimeter();
                    Logger.Log(1, $"DEBUG ALTIMETER: Temp -> {_altimeterData.TemperatureDegC} °c, Pressure -> {_altimeterData.PressureMbar} mbar, Altitude -> {_altimeterData.AltitudeFt} ft");
                }
                catch( Exception e)
                {
                    // On failure the earlier value is kept, so if none was held, the next status
                    // message from an FSS.Device tries again.
                    Logger.Log(1, $"HandleDeviceAltimeterSetup altimeter failed {e}");
                }
             }
        }

        #endregion SDK ShotProcesser Helper
    }
}
