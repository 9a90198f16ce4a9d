// Stand-in for the launch-monitor SDK (namespace FSS): the screen API, answering from one room
// configuration (screen size, golfer eye height, ball spot and camera positions for each hand, one placement for every model)
// that the host can replace or change, and computing where a launch meets the screen. Plain, drag-free.
// Devices are not rebuilt.
using System;

namespace FSS
{
    public class ScreenAPI
    {
        private const double MphToMetersPerSecond = 0.44704;
        private const double Gravity = 9.81;

        private static readonly object RoomLock = new object();
        private static RoomConfig _roomConfigCurrent = new RoomConfig();

        private readonly SDK _sdk;

        internal ScreenAPI(SDK sdk)
        {
            _sdk = sdk;
        }

        public enum Model
        {
            None = 0,
            GC2 = 1,
            GCHawk = 2,
            GC3 = 3,
            GCQuad = 4,
            LPi = 5,
            Falcon = 6,
            GCH = GCHawk
        }

        /// <summary>
        /// A point of the room, in metres: X to the right as the golfer faces the screen, Y up from the
        /// floor, Z towards the screen, with the origin on the floor at the screen's bottom centre (so
        /// points in front of the screen have a negative Z).
        /// </summary>
        public class Point3D
        {
            public double X;
            public double Y;
            public double Z;

            public Point3D()
            {
            }

            public Point3D(double x, double y, double z)
            {
                X = x;
                Y = y;
                Z = z;
            }
        }

        /// <summary>
        /// Where a device model's ball spot (its projectile origin) and the golfer's eyes (the camera)
        /// are, for a right-handed and a left-handed golfer.
        /// </summary>
        public class DeviceConfig
        {
            public Point3D RightHandRoomOffset_m;
            public Point3D LeftHandRoomOffset_m;
            public Point3D RightHandCameraPosition_m;
            public Point3D LeftHandCameraPosition_m;

            /// <summary>
            /// The plain room: the ball spot 3.048 m (10 ft) in front of the screen, 0.3048 m off centre
            /// away from the golfer (to the right for a right-handed golfer, who stands on its left);
            /// the camera at the golfer's eyes, 0.6096 m beside the ball on the golfer's side.
            /// </summary>
            public DeviceConfig(double golferEyeHeight_m)
            {
                RightHandRoomOffset_m = new Point3D(0.3048, 0.0, -3.048);
                LeftHandRoomOffset_m = new Point3D(-0.3048, 0.0, -3.048);
                RightHandCameraPosition_m = new Point3D(-0.3048, golferEyeHeight_m, -3.048);
                LeftHandCameraPosition_m = new Point3D(0.3048, golferEyeHeight_m, -3.048);
            }
        }

        /// <summary>
        /// The room: a 4.2672 m x 2.5908 m (14 ft x 8.5 ft) screen, a golfer whose eyes are 1.6764 m
        /// (5.5 ft) high, and the same plain placement for every model unless the host changes one.
        /// </summary>
        public class RoomConfig
        {
            public double ScreenWidth_m = 4.2672;
            public double ScreenHeight_m = 2.5908;
            public double GolferEyeHeight_m = 1.6764;

            /// <summary>The placement every model uses.</summary>
            public DeviceConfig GC2Config;

            public RoomConfig()
            {
                GC2Config = new DeviceConfig(GolferEyeHeight_m);
            }
        }

        /// <summary>
        /// The room configuration in use (the live object: changes to it apply at once).
        /// </summary>
        public static RoomConfig GetRoomConfigCurrent()
        {
            lock (RoomLock)
            {
                return _roomConfigCurrent;
            }
        }

        /// <summary>
        /// Host side: replaces the room configuration; null restores the plain one.
        /// </summary>
        public static void SetRoomConfigCurrent(RoomConfig roomConfig)
        {
            lock (RoomLock)
            {
                _roomConfigCurrent = roomConfig ?? new RoomConfig();
            }
        }

        public double ScreenWidthMeters()
        {
            return GetRoomConfigCurrent().ScreenWidth_m;
        }

        public double ScreenHeightMeters()
        {
            return GetRoomConfigCurrent().ScreenHeight_m;
        }

        /// <summary>
        /// The ball spot of a model for a hand, as { X, Y, Z } in metres.
        /// </summary>
        public double[] DevicePositionMeters(Model model, bool isRightHanded)
        {
            DeviceConfig config = GetRoomConfigCurrent().GC2Config;
            return ToArray(isRightHanded ? config.RightHandRoomOffset_m : config.LeftHandRoomOffset_m);
        }

        /// <summary>
        /// The camera (the golfer's eyes) of a model for a hand, as { X, Y, Z } in metres.
        /// </summary>
        public double[] CameraPositonMeters(Model model, bool isRightHanded)
        {
            DeviceConfig config = GetRoomConfigCurrent().GC2Config;
            return ToArray(isRightHanded ? config.RightHandCameraPosition_m : config.LeftHandCameraPosition_m);
        }

        /// <summary>
        /// Works out where a device's launch meets the screen (for the device's model and current
        /// handedness) and raises HandleOnImpact(device, ImpactArgs) on the SDK's handler.
        /// </summary>
        public void NewBallLaunch(Device device, BallLaunch launch)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            ImpactData impact = ComputeImpact(launch, device.IsRightHanded);
            _sdk.Raise("HandleOnImpact", device, new ImpactArgs(impact));
        }

        /// <summary>
        /// Works out where a GC2 launch meets the screen (GC2 placement for the given hand) and raises
        /// HandleOnImpact(this screen API, ImpactArgs) on the SDK's handler.
        /// </summary>
        public void NewGC2BallLaunch(BallLaunch launch, bool isRightHanded)
        {
            ImpactData impact = ComputeImpact(launch, isRightHanded);
            _sdk.Raise("HandleOnImpact", this, new ImpactArgs(impact));
        }

        /// <summary>
        /// Drag-free flight from the model's ball spot (moved by the launch's start point, in mm) to the
        /// screen plane Z = 0. The impact carries the launch's shot number and spin.
        /// </summary>
        internal static ImpactData ComputeImpact(BallLaunch launch, bool isRightHanded)
        {
            if (launch == null)
            {
                throw new ArgumentNullException(nameof(launch));
            }

            DeviceConfig config = GetRoomConfigCurrent().GC2Config;
            Point3D spot = isRightHanded ? config.RightHandRoomOffset_m : config.LeftHandRoomOffset_m;

            double y0 = spot.Y + launch.WorldStartYmm / 1000.0;
            double z0 = spot.Z + launch.WorldStartZmm / 1000.0;

            double speed = launch.BallSpeedMPH * MphToMetersPerSecond;
            double elevation = launch.LaunchAngleDeg * Math.PI / 180.0;
            double azimuth = launch.AzimuthDeg * Math.PI / 180.0;
            double vy = speed * Math.Sin(elevation);
            double vz = speed * Math.Cos(elevation) * Math.Cos(azimuth);

            var impact = new ImpactData
            {
                ShotNumber = launch.ShotNumber,
                BackSpinRpm = launch.BackSpinRPM,
                SideSpinRpm = launch.SideSpinRPM,
                RifleAxisDeg = launch.RifleAxisDeg
            };

            // A ball already at or past the screen, or not moving towards it, never meets it.
            if (z0 >= 0.0 || vz <= 0.0)
            {
                impact.ImpactScreenAboveGround = false;
                return impact;
            }

            double t = -z0 / vz;
            double y = y0 + vy * t - 0.5 * Gravity * t * t;

            impact.ImpactScreenAboveGround = y > 0.0;
            return impact;
        }

        private static double[] ToArray(Point3D point)
        {
            return new[] { point.X, point.Y, point.Z };
        }
    }
}
