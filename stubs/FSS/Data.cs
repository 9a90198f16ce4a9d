// Stand-in for the launch-monitor SDK (namespace FSS): the data records a device reports (launch, spin,
// club, altimeter, screen impact, status, hit zones, flight samples). Plain data. Devices are not rebuilt.
using System.Collections.Generic;

namespace FSS
{
    /// <summary>
    /// Ball types a flight equation can be told about. A practice ball flies with more drag.
    /// </summary>
    public enum BallType
    {
        BALL_TYPE__PREMIUM = 0,
        BALL_TYPE__PRACTICE = 1
    }

    /// <summary>
    /// Tracking mode kept by the caller's data model. src names no member.
    /// </summary>
    public enum TrackingMode
    {
    }

    /// <summary>
    /// The ball as it leaves the club: speed in mph, angles in degrees (azimuth positive to the right),
    /// spin in rpm, start point in millimetres from the device's ball spot.
    /// </summary>
    public class BallLaunch
    {
        public uint ShotNumber;
        public float BallSpeedMPH;
        public float LaunchAngleDeg;
        public float AzimuthDeg;
        public float BackSpinRPM;
        public float SideSpinRPM;
        public float RifleAxisDeg;
        public uint TimeSinceContact_ms;
        public int LaunchFlags;
        public float WorldStartXmm;
        public float WorldStartYmm;
        public float WorldStartZmm;
    }

    /// <summary>
    /// Measured spin of a shot, in rpm. Positive side spin curves the ball to the right.
    /// </summary>
    public class SpinData
    {
        public uint ShotNumber;
        public float BackSpinRPM;
        public float SideSpinRPM;
        public float RifleAxisDeg;
        public int SpinIsValid;
        public uint TimeSinceContact_ms;
    }

    /// <summary>
    /// Measured club delivery of a shot: speeds in mph, angles in degrees, impact offsets in millimetres.
    /// </summary>
    public class ClubData
    {
        public uint ShotNumber;
        public float ClubSpeedMPH;
        public float ClubSpeedAtImpactMPH;
        public float VerticalPathDeg;
        public float HorizontalPathDeg;
        public float FaceAngleDeg;
        public float LieDeg;
        public float LoftDeg;
        public float EffectiveLoftDeg;
        public float HorizontalImpact_mm;
        public float VerticalImpact_mm;
        public float FAxisDeg;
        public float ClosingRateDegSec;
        public uint TimeSinceContactMS;
    }

    /// <summary>
    /// A device's air readings.
    /// </summary>
    public class AltimeterData
    {
        public float AltitudeFt;
        public float PressureMbar;
        public float TemperatureDegC;

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "AltitudeFt={0}, PressureMbar={1}, TemperatureDegC={2}", AltitudeFt, PressureMbar, TemperatureDegC);
        }
    }

    /// <summary>
    /// Where a launched ball meets the screen: ImpactScreenAboveGround is false when the ball would
    /// reach the screen plane at or under the floor, or never reaches it.
    /// </summary>
    public class ImpactData
    {
        public uint ShotNumber;
        public bool ImpactScreenAboveGround;
        public float BackSpinRpm;
        public float SideSpinRpm;
        public float RifleAxisDeg;
    }

    /// <summary>
    /// One sample of a flight: metres from the launch point (X to the right, Y up, Z downrange) and
    /// velocity in metres per second.
    /// </summary>
    public class BallPosition
    {
        public double X_meters;
        public double Y_meters;
        public double Z_meters;
        public double Vx_mps;
        public double Vy_mps;
        public double Vz_mps;
    }

    /// <summary>
    /// The sizes, in camera pixels, of a device's hit zones.
    /// </summary>
    public class HitZoneData
    {
        public ZoneDimensions BallOnlyZoneDimensions = new ZoneDimensions();
        public ZoneDimensions BallAndClubZoneDimensions = new ZoneDimensions();

        public class ZoneDimensions
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// A ball seen by the device's camera, in pixels within the hit zone.
        /// </summary>
        public class PixelPoint
        {
            public ushort X;
            public ushort Y;
        }
    }

    /// <summary>
    /// What a device reports about itself: the ball's state, club mode, handedness and the balls it sees.
    /// </summary>
    public class StatusData
    {
        public BallStatus Status;
        public ClubMode BallClubMode;
        public ShotDirection Handedness;
        public List<HitZoneData.PixelPoint> Balls = new List<HitZoneData.PixelPoint>();

        public enum BallStatus
        {
            NotDetected = 0,
            NotLocked = 1,
            Locked = 2,
            BallNone = NotDetected,
            BallLocked = Locked
        }

        /// <summary>
        /// BallOnly tracks the ball alone; ClubBall (also called DRIVER) tracks ball and club.
        /// </summary>
        public enum ClubMode
        {
            BallOnly = 0,
            ClubBall = 1,
            DRIVER = ClubBall
        }

        public enum ShotDirection
        {
            LeftHanded = 0,
            RightHanded = 1,
            RIGHT = RightHanded
        }
    }

    /// <summary>
    /// A device's report of an internal fault.
    /// </summary>
    public class DeviceAssertData
    {
        public string DeviceAssertString;
        public string DeviceAssertEndUserString;

        public override string ToString()
        {
            return DeviceAssertString;
        }
    }
}
