// Stand-in for the launch-monitor SDK (namespace FSS): a launch monitor. The SDK side answers status,
// altimeter and hit zones and takes club mode and handedness commands; the host side (the example, tests)
// makes it report status, shots, screen impacts and asserts through the SDK it is connected through.
// Plain, from the values the host gives it. Devices are not rebuilt.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace FSS
{
    public enum ConnectionType
    {
        CTUnknown = 0,
        CTNone = 1,
        CTUsb = 2,
        CTWiFi = 3,
        CTBluetooth = 4,
        BLUETOOTH = CTBluetooth
    }

    public class DeviceInfo
    {
        internal DeviceInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public enum DeviceTypes
        {
            GC2,
            GCH,
            GC3,
            GC3S,
            LaunchPro,
            GCQ,
            LPi,
            QUADMAX,
            Falcon
        }
    }

    public class Device
    {
        private readonly object _lock = new object();

        private SDK _connectedSdk;

        private StatusData.BallStatus _ballStatus = StatusData.BallStatus.NotDetected;
        private StatusData.ClubMode _clubMode = StatusData.ClubMode.BallOnly;
        private StatusData.ShotDirection _handedness = StatusData.ShotDirection.RightHanded;
        private ushort _ballX;
        private ushort _ballY;

        private float _altitudeFt = 0f;
        private float _pressureMbar = 1013.25f;
        private float _temperatureDegC = 15f;

        private int _ballOnlyZoneX = 320;
        private int _ballOnlyZoneY = 240;
        private int _ballAndClubZoneX = 640;
        private int _ballAndClubZoneY = 480;

        private uint _shotNumber;
        private BallLaunch _lastLaunch;
        private SpinData _lastSpin;

        /// <summary>
        /// Host side: a launch monitor to plug in with SDK.PlugIn. It starts with no ball seen, ball-only
        /// club mode, right-handed; altimeter 0 ft, 1013.25 mbar, 15 °C; hit zones 320 x 240 (ball only)
        /// and 640 x 480 (ball and club) pixels.
        /// </summary>
        public Device(string name, string serial, DeviceInfo.DeviceTypes deviceType, ConnectionType connectionType)
        {
            Info = new DeviceInfo(name);
            Serial = serial;
            DeviceType = deviceType;
            ConnectionType = connectionType;
        }

        public DeviceInfo Info { get; }

        public string Name
        {
            get { return Info.Name; }
        }

        public string Serial { get; }

        public DeviceInfo.DeviceTypes DeviceType { get; }

        public ConnectionType ConnectionType { get; }

        public bool IsConnected
        {
            get { return ConnectedSdk != null; }
        }

        /// <summary>
        /// Host side: the number of the last shot launched (0 before the first).
        /// </summary>
        public uint ShotNumber
        {
            get
            {
                lock (_lock)
                {
                    return _shotNumber;
                }
            }
        }

        internal SDK ConnectedSdk
        {
            get
            {
                lock (_lock)
                {
                    return _connectedSdk;
                }
            }
        }

        #region SDK side

        /// <summary>
        /// The device's current status. The stand-in's status is always current, so refresh changes
        /// nothing.
        /// </summary>
        public StatusData GetStatus(bool refresh)
        {
            lock (_lock)
            {
                var status = new StatusData
                {
                    Status = _ballStatus,
                    BallClubMode = _clubMode,
                    Handedness = _handedness,
                    Balls = new List<HitZoneData.PixelPoint>()
                };

                // A ball is listed whenever one is seen.
                if (_ballStatus != StatusData.BallStatus.NotDetected)
                {
                    status.Balls.Add(new HitZoneData.PixelPoint { X = _ballX, Y = _ballY });
                }

                return status;
            }
        }

        public Task<StatusData> GetStatusAsync()
        {
            return Task.FromResult(GetStatus(true));
        }

        /// <summary>
        /// Club mode on tracks ball and club (ClubBall), off tracks the ball only. Later status reports
        /// carry it.
        /// </summary>
        public Task SetClubModeAsync(bool isClubModeEnabled)
        {
            lock (_lock)
            {
                _clubMode = isClubModeEnabled ? StatusData.ClubMode.ClubBall : StatusData.ClubMode.BallOnly;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Later status reports carry the handedness set here.
        /// </summary>
        public Task SetHandednessAsync(bool isRightHanded)
        {
            lock (_lock)
            {
                _handedness = isRightHanded ? StatusData.ShotDirection.RightHanded : StatusData.ShotDirection.LeftHanded;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The device's air readings, in a new record.
        /// </summary>
        public AltimeterData GetAltimeter()
        {
            lock (_lock)
            {
                return new AltimeterData
                {
                    AltitudeFt = _altitudeFt,
                    PressureMbar = _pressureMbar,
                    TemperatureDegC = _temperatureDegC
                };
            }
        }

        /// <summary>
        /// The device's hit-zone sizes, in a new record.
        /// </summary>
        public HitZoneData GetHitZoneData()
        {
            lock (_lock)
            {
                var data = new HitZoneData();
                data.BallOnlyZoneDimensions.X = _ballOnlyZoneX;
                data.BallOnlyZoneDimensions.Y = _ballOnlyZoneY;
                data.BallAndClubZoneDimensions.X = _ballAndClubZoneX;
                data.BallAndClubZoneDimensions.Y = _ballAndClubZoneY;
                return data;
            }
        }

        #endregion SDK side

        #region Host side

        /// <summary>
        /// Host side: what GetAltimeter answers from now on.
        /// </summary>
        public void SetAltimeter(float altitudeFt, float pressureMbar, float temperatureDegC)
        {
            lock (_lock)
            {
                _altitudeFt = altitudeFt;
                _pressureMbar = pressureMbar;
                _temperatureDegC = temperatureDegC;
            }
        }

        /// <summary>
        /// Host side: what GetHitZoneData answers from now on, in pixels.
        /// </summary>
        public void SetHitZoneSizes(int ballOnlyX, int ballOnlyY, int ballAndClubX, int ballAndClubY)
        {
            lock (_lock)
            {
                _ballOnlyZoneX = ballOnlyX;
                _ballOnlyZoneY = ballOnlyY;
                _ballAndClubZoneX = ballAndClubX;
                _ballAndClubZoneY = ballAndClubY;
            }
        }

        /// <summary>
        /// Host side: the device reports its current status (HandleOnStatusData). False, with nothing
        /// reported, when it is not connected.
        /// </summary>
        public bool ReportStatus()
        {
            SDK sdk = ConnectedSdk;
            if (sdk == null)
            {
                return false;
            }

            sdk.Raise("HandleOnStatusData", this, new StatusDataArgs(GetStatus(true)));
            return true;
        }

        /// <summary>
        /// Host side: the device sees the ball in this state at this pixel point (0 to 65535) and reports
        /// its status, with its current club mode and handedness. The state is kept even when it is
        /// not connected (then nothing is reported and the result is false).
        /// </summary>
        public bool ReportStatus(StatusData.BallStatus ballStatus, int ballX, int ballY)
        {
            if (ballX < ushort.MinValue || ballX > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(ballX));
            }

            if (ballY < ushort.MinValue || ballY > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(ballY));
            }

            lock (_lock)
            {
                _ballStatus = ballStatus;
                _ballX = (ushort)ballX;
                _ballY = (ushort)ballY;
            }

            return ReportStatus();
        }

        /// <summary>
        /// Host side: a whole shot, reported as the launch, then the spin, then (when club is given) the
        /// club data. False, with nothing reported, when the device is not connected.
        /// </summary>
        public bool ReportShot(float ballSpeedMph, float launchAngleDeg, float azimuthDeg, float backSpinRpm, float sideSpinRpm, ClubData club = null)
        {
            if (!ReportLaunch(ballSpeedMph, launchAngleDeg, azimuthDeg, backSpinRpm, sideSpinRpm))
            {
                return false;
            }

            ReportSpin(backSpinRpm, sideSpinRpm);
            if (club != null)
            {
                ReportClub(club);
            }

            return true;
        }

        /// <summary>
        /// Host side: a new shot (the shot number goes up by one) leaves the ball spot at this speed and
        /// these angles (HandleOnBallLaunch), with the spin the device measured at launch (none by default);
        /// the spin data follows in ReportSpin.
        /// </summary>
        public bool ReportLaunch(float ballSpeedMph, float launchAngleDeg, float azimuthDeg, float backSpinRpm = 0f, float sideSpinRpm = 0f)
        {
            SDK sdk = ConnectedSdk;
            if (sdk == null)
            {
                return false;
            }

            BallLaunch launch;
            lock (_lock)
            {
                _shotNumber++;
                _lastLaunch = new BallLaunch
                {
                    ShotNumber = _shotNumber,
                    BallSpeedMPH = ballSpeedMph,
                    LaunchAngleDeg = launchAngleDeg,
                    AzimuthDeg = azimuthDeg,
                    BackSpinRPM = backSpinRpm,
                    SideSpinRPM = sideSpinRpm
                };
                _lastSpin = null;
                launch = CopyOf(_lastLaunch);
            }

            sdk.Raise("HandleOnBallLaunch", this, new BallLaunchArgs(launch));
            return true;
        }

        /// <summary>
        /// Host side: the spin of the current shot (HandleOnSpinData).
        /// </summary>
        public bool ReportSpin(float backSpinRpm, float sideSpinRpm)
        {
            SDK sdk = ConnectedSdk;
            if (sdk == null)
            {
                return false;
            }

            SpinData spin;
            lock (_lock)
            {
                _lastSpin = new SpinData
                {
                    ShotNumber = _shotNumber,
                    BackSpinRPM = backSpinRpm,
                    SideSpinRPM = sideSpinRpm,
                    SpinIsValid = 1
                };
                spin = CopyOf(_lastSpin);
            }

            sdk.Raise("HandleOnSpinData", this, new SpinDataArgs(spin));
            return true;
        }

        /// <summary>
        /// Host side: the club data of the current shot (HandleOnClubData): a copy of club with the
        /// current shot number.
        /// </summary>
        public bool ReportClub(ClubData club)
        {
            if (club == null)
            {
                throw new ArgumentNullException(nameof(club));
            }

            SDK sdk = ConnectedSdk;
            if (sdk == null)
            {
                return false;
            }

            ClubData data = CopyOf(club);
            data.ShotNumber = ShotNumber;
            sdk.Raise("HandleOnClubData", this, new ClubDataArgs(data));
            return true;
        }

        /// <summary>
        /// Host side: the device reports where the current shot meets the screen (HandleOnImpact),
        /// computed by ScreenAPI from the room configuration for this device's model and handedness,
        /// with the current shot's spin. False when not connected or before the first launch.
        /// </summary>
        public bool ReportImpact()
        {
            SDK sdk = ConnectedSdk;
            if (sdk == null)
            {
                return false;
            }

            BallLaunch launch;
            bool isRightHanded;
            lock (_lock)
            {
                if (_lastLaunch == null)
                {
                    return false;
                }

                launch = CopyOf(_lastLaunch);
                if (_lastSpin != null)
                {
                    launch.BackSpinRPM = _lastSpin.BackSpinRPM;
                    launch.SideSpinRPM = _lastSpin.SideSpinRPM;
                }

                isRightHanded = _handedness == StatusData.ShotDirection.RightHanded;
            }

            ImpactData impact = ScreenAPI.ComputeImpact(launch, isRightHanded);
            sdk.Raise("HandleOnImpact", this, new ImpactArgs(impact));
            return true;
        }

        #endregion Host side

        internal bool TryConnect(SDK sdk)
        {
            lock (_lock)
            {
                if (_connectedSdk != null)
                {
                    return false;
                }

                _connectedSdk = sdk;
                return true;
            }
        }

        internal bool TryDisconnect(SDK sdk)
        {
            lock (_lock)
            {
                if (_connectedSdk != sdk)
                {
                    return false;
                }

                _connectedSdk = null;
                return true;
            }
        }

        internal bool IsRightHanded
        {
            get
            {
                lock (_lock)
                {
                    return _handedness == StatusData.ShotDirection.RightHanded;
                }
            }
        }

        /// <summary>A copy of a data record, so what the handler gets is not changed by later reports.</summary>
        private static T CopyOf<T>(T record) where T : class =>
            (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(record, null);
    }
}
