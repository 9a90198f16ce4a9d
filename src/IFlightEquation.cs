/*
 * Contract for a flight model: set the air conditions, compute a launch's trajectory as an array
 * of positions, then read its carry and peak.
 */
using FSS;
using UnityEngine;

public interface IFlightEquation
{
    void SetEnvironment(int altitudeMeters, int relativeHumidity, double temperatureF, double pressurePSI);
    BallPosition[] GetTrajectorySynchronous(BallLaunch data, int speedFactor, int maxTrajectoryPoints);
    double GetCarryMeters();
    BallPosition GetPeakPosition();
}
