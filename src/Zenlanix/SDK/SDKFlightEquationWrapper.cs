/*
 * Implements IFlightEquation over two equations. Carry distance and peak position come from a
 * GCQuadFlightEquationWrapper, trajectories come from the FlightEquation passed in, and trajectory
 * requests and environment settings go to both.
 */
using FSS;

namespace Zenlanix.SDK
{
    internal class SDKFlightEquationWrapper : IFlightEquation
    {
        private FlightEquation flightEquation;
        Zenlanix.ShotProcessing.GCQuadFlightEquationWrapper ripped = new Zenlanix.ShotProcessing.GCQuadFlightEquationWrapper();

        public SDKFlightEquationWrapper(FlightEquation flightEquation)
        {
            this.flightEquation = flightEquation;
        }

        public double GetCarryMeters()
        {
            return ripped.GetCarryMeters();
        }

        public BallPosition GetPeakPosition()
        {
            return ripped.GetPeakPosition();
        }

        public BallPosition[] GetTrajectorySynchronous(BallLaunch data, int points, int startHeight)
        {
            // ripped computes the same trajectory first and its result is dropped; only
            // flightEquation's points are returned.
            ripped.GetTrajectorySynchronous(data, points, startHeight);
            return flightEquation.GetTrajectorySynchronous(data, points, startHeight);
        }

        public void SetEnvironment(int v1, int v2, double temperatureF, double pressurePSI)
        {
            ripped.SetEnvironment(v1, v2, temperatureF, pressurePSI);
            // flightEquation takes a fifth argument, which is fixed at 70 here.
            flightEquation.SetEnvironment(v1, v2, temperatureF, pressurePSI, 70d);
        }
    }
}
