/*
 * Tests the flight equation directly. A launch goes into `GetTrajectory` together with a backspin,
 * 0 and 14.7, and the returned carry and sampled positions are checked. The checks cover a
 * plausible carry, carry growing with speed, spin coming only from the arguments, and a degenerate
 * level launch.
 */
using FSS;
using Xunit;
using Zenlanix.ShotProcessing;

namespace Zenlanix.Tests
{
    public class FlightEquationTests
    {
        /// <summary>
        /// Builds a launch with zero azimuth and keeps only the carry, so tests can compare two
        /// speeds in one expression.
        /// </summary>
        private static double Carry(float speedMph, float launchDeg, double backSpin = 3000)
        {
            var launch = new BallLaunch { BallSpeedMPH = speedMph, LaunchAngleDeg = launchDeg, AzimuthDeg = 0 };
            return new GCQuadFlightEquation().GetTrajectory(launch, backSpin, 0, 14.7).carry;
        }

        [Fact]
        public void RealLaunchCarriesPlausiblyAndMoreSpeedCarriesFurther()
        {
            double carry = Carry(150, 12);
            Assert.InRange(carry, 150, 300);
            // Only the ball speed differs between the two calls, so a longer carry here comes from
            // the extra 20 mph alone.
            Assert.True(Carry(170, 12) > carry);
        }

        [Fact]
        public void SpinArgumentsDecideTheFlightAndItIsSampledAtTheTimeStep()
        {
            var launch = new BallLaunch { BallSpeedMPH = 150, LaunchAngleDeg = 12 };
            var (carry, _, positions) = new GCQuadFlightEquation().GetTrajectory(launch, 3000, 0, 14.7);
            // Spin is set on the launch only after the first call; the equal carry below shows the
            // equation reads spin from its arguments, not from `SideSpinRPM`.
            launch.SideSpinRPM = -5000;
            Assert.Equal(carry, new GCQuadFlightEquation().GetTrajectory(launch, 3000, 0, 14.7).carry);
            // A flight of about six seconds in 0.1 s steps.
            Assert.InRange(positions.Length, 40, 80);
        }

        [Fact]
        public void LevelLaunchGivesTwoPointsAndNoCarry()
        {
            // A zero launch angle with zero backspin never climbs, so the result is exactly two
            // points and a carry of 0.
            var launch = new BallLaunch { BallSpeedMPH = 100, LaunchAngleDeg = 0 };
            var (carry, _, positions) = new GCQuadFlightEquation().GetTrajectory(launch, 0, 0, 14.7);
            Assert.Equal(0, carry);
            Assert.Equal(2, positions.Length);
        }
    }
}
