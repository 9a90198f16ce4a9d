// Stand-in for the launch-monitor SDK (namespace FSS): the flight equation. A plain trajectory computed
// from the launch's speed, launch angle and azimuth (with gravity, linear air drag and a simple spin lift
// scaled by the air density of the environment set), sampled every 10 ms. Devices are not rebuilt.
using System;
using System.Collections.Generic;

namespace FSS
{
    public class FlightEquation
    {
        private const double MphToMetersPerSecond = 0.44704;
        private const double RpmToRadiansPerSecond = 2.0 * Math.PI / 60.0;
        private const double Gravity = 9.81;
        private const double BallRadius_m = 0.02134;

        /// <summary>
        /// Air density of the standard environment (59 °F, 14.696 psi, dry), kg/m³.
        /// </summary>
        private const double StandardAirDensity = 1.225;

        /// <summary>
        /// Linear drag, per second, in standard air: the drag deceleration is this times the ball's
        /// speed through the air.
        /// </summary>
        private const double DragPerSecond = 0.1;

        /// <summary>
        /// Spin lift in standard air: the lift acceleration is this times the spin (rad/s) times the
        /// ball's speed through the air, at right angles to both.
        /// </summary>
        private const double LiftPerRadian = 2.5e-4;

        /// <summary>
        /// Lift stops growing with spin once the ball's surface speed from spin reaches this share of
        /// its speed through the air.
        /// </summary>
        private const double MaxSpinRatio = 0.1;

        /// <summary>
        /// A practice ball has this much more drag.
        /// </summary>
        private const double PracticeBallDragFactor = 1.2;

        private const double SampleInterval_s = 0.01;
        private const int StepsPerSample = 10;

        private double _airDensity = StandardAirDensity;
        private double _windSpeed_mps;
        private double _windDirection_deg;

        public BallType BallType { get; set; }

        /// <summary>
        /// Sets the air the ball flies through: wind speed in m/s and the direction it blows towards in
        /// degrees (0 downrange, 90 to the right), air temperature in °F, air pressure in psi and
        /// relative humidity in percent. The air density follows from the last three.
        /// </summary>
        public void SetEnvironment(double windSpeedMetersPerSec, double windDirectionDeg, double temperatureF, double pressurePsi, double relativeHumidityPercent)
        {
            double temperatureK = (temperatureF - 32.0) * 5.0 / 9.0 + 273.15;
            if (temperatureK <= 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(temperatureF));
            }

            if (pressurePsi <= 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(pressurePsi));
            }

            double humidity = Math.Max(0.0, Math.Min(100.0, relativeHumidityPercent));
            double pressurePa = pressurePsi * 6894.757;
            double temperatureC = temperatureK - 273.15;
            // Water vapour pressure from the saturation pressure (Tetens) and the humidity.
            double vapourPa = humidity / 100.0 * 610.78 * Math.Exp(17.27 * temperatureC / (temperatureC + 237.3));
            vapourPa = Math.Min(vapourPa, pressurePa);
            double dryPa = pressurePa - vapourPa;

            _airDensity = dryPa / (287.058 * temperatureK) + vapourPa / (461.495 * temperatureK);
            _windSpeed_mps = windSpeedMetersPerSec;
            _windDirection_deg = windDirectionDeg;
        }

        /// <summary>
        /// Computes the flight now. Samples are 10 ms apart, from the launch point (0, 0, 0) at time 0,
        /// in metres (X to the right, Y up, Z downrange) with velocities in m/s. The flight ends with
        /// the first sample below endHeightMm (millimetres relative to the launch point; callers pass
        /// -100, just under the ground) or at maxPositions samples.
        /// </summary>
        public BallPosition[] GetTrajectorySynchronous(BallLaunch launch, int maxPositions, int endHeightMm)
        {
            if (launch == null)
            {
                throw new ArgumentNullException(nameof(launch));
            }

            var positions = new List<BallPosition>();
            if (maxPositions <= 0)
            {
                return positions.ToArray();
            }

            double density = _airDensity / StandardAirDensity;
            double drag = DragPerSecond * density * (BallType == BallType.BALL_TYPE__PRACTICE ? PracticeBallDragFactor : 1.0);
            double lift = LiftPerRadian * density;
            double endHeight = endHeightMm / 1000.0;

            double speed = launch.BallSpeedMPH * MphToMetersPerSecond;
            double elevation = launch.LaunchAngleDeg * Math.PI / 180.0;
            double azimuth = launch.AzimuthDeg * Math.PI / 180.0;
            double headingX = Math.Sin(azimuth);
            double headingZ = Math.Cos(azimuth);

            double px = 0.0;
            double py = 0.0;
            double pz = 0.0;
            double vx = speed * Math.Cos(elevation) * headingX;
            double vy = speed * Math.Sin(elevation);
            double vz = speed * Math.Cos(elevation) * headingZ;

            // Backspin turns about the horizontal axis across the launch heading, so it lifts; side
            // spin turns about the vertical axis, and positive side spin curves the ball to the right.
            double backSpin = launch.BackSpinRPM * RpmToRadiansPerSecond;
            double sideSpin = launch.SideSpinRPM * RpmToRadiansPerSecond;
            double wx = -headingZ * backSpin;
            double wy = sideSpin;
            double wz = headingX * backSpin;
            double spin = Math.Sqrt(wx * wx + wy * wy + wz * wz);
            if (spin > 0.0)
            {
                wx /= spin;
                wy /= spin;
                wz /= spin;
            }

            double windDirection = _windDirection_deg * Math.PI / 180.0;
            double windX = _windSpeed_mps * Math.Sin(windDirection);
            double windZ = _windSpeed_mps * Math.Cos(windDirection);

            double step = SampleInterval_s / StepsPerSample;
            positions.Add(Sample(px, py, pz, vx, vy, vz));

            while (positions.Count < maxPositions)
            {
                for (int i = 0; i < StepsPerSample; i++)
                {
                    double rx = vx - windX;
                    double ry = vy;
                    double rz = vz - windZ;
                    double airSpeed = Math.Sqrt(rx * rx + ry * ry + rz * rz);
                    double effectiveSpin = Math.Min(spin, MaxSpinRatio * airSpeed / BallRadius_m);

                    // Lift along (spin axis x air velocity): at right angles to both.
                    double liftX = wy * rz - wz * ry;
                    double liftY = wz * rx - wx * rz;
                    double liftZ = wx * ry - wy * rx;

                    double ax = -drag * rx + lift * effectiveSpin * liftX;
                    double ay = -Gravity - drag * ry + lift * effectiveSpin * liftY;
                    double az = -drag * rz + lift * effectiveSpin * liftZ;

                    vx += ax * step;
                    vy += ay * step;
                    vz += az * step;
                    px += vx * step;
                    py += vy * step;
                    pz += vz * step;
                }

                positions.Add(Sample(px, py, pz, vx, vy, vz));

                if (py < endHeight)
                {
                    break;
                }
            }

            return positions.ToArray();
        }

        private static BallPosition Sample(double x, double y, double z, double vx, double vy, double vz)
        {
            return new BallPosition
            {
                X_meters = x,
                Y_meters = y,
                Z_meters = z,
                Vx_mps = vx,
                Vy_mps = vy,
                Vz_mps = vz
            };
        }
    }
}
