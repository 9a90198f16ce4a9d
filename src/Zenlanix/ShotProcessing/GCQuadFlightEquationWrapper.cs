/*
 * Adapts GCQuadFlightEquation to IFlightEquation: a trajectory call passes the launch data, its
 * two spin values and the stored pressure to the equation, and caches the returned carry for
 * GetCarryMeters.
 */
namespace Zenlanix.ShotProcessing
{
    public class GCQuadFlightEquationWrapper : IFlightEquation
    {
        readonly GCQuadFlightEquation equation = new GCQuadFlightEquation();

        private double pressurePSI = 14.696;

        double _carryMeters;
        /// <summary>
        /// Returns the carry from the most recent trajectory call, or 0 before any call.
        /// </summary>
        public double GetCarryMeters()
        {
            return _carryMeters;
        }

        public FSS.BallPosition GetPeakPosition()
        {
            // Read straight from the wrapped equation's field rather than cached here.
            return equation._peakPosition;
        }

        public FSS.BallPosition[] GetTrajectorySynchronous(FSS.BallLaunch data, int points, int startHeight)
        {
            var trajectory = equation.GetTrajectory( data,  data.BackSpinRPM, data.SideSpinRPM, pressurePSI);
          
            var carry = trajectory.carry;
            var positions = trajectory.positions;


            _carryMeters = carry;

            return positions;
        }

        public void SetEnvironment(int v1, int v2, double temperatureF, double pressurePSI)
        {
            this.pressurePSI = pressurePSI;
        }
    }
}
