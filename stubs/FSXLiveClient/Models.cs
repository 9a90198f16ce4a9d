// Stand-in for the cloud client's models (namespace FSXLiveClient.Models): the ball and club records a
// shot stores, in SI units. Plain data; the cloud client is not rebuilt.
namespace FSXLiveClient.Models
{
    /// <summary>
    /// A shot's ball flight: speeds in m/s, angles in degrees, spin in rpm, distances in metres.
    /// </summary>
    public class BallData
    {
        public float BallSpeed_MS { get; set; }
        public float Elevation_DEG { get; set; }
        public float Azimuth_DEG { get; set; }
        public float BackSpin_RPM { get; set; }
        public float SideSpin_RPM { get; set; }
        public float TotalSpin_RPM { get; set; }
        public float FlightCarryDistance_M { get; set; }
        public float FlightMaxHeight_M { get; set; }
        public float FlightOfflineDistance_M { get; set; }
        public float FlightTotalDistance_M { get; set; }
        public float FlightTotalOfflineDistance_M { get; set; }
    }

    /// <summary>
    /// A shot's club delivery: speeds in m/s, angles in degrees, face impact in millimetres.
    /// </summary>
    public class ClubData
    {
        public string ShotID { get; set; }
        public float ClubSpeed_MS { get; set; }
        public float ClubSpeedAtImpact_MS { get; set; }
        public float Efficiency { get; set; }
        public float ClubPath_DEG { get; set; }
        public float AngleOfAttack_DEG { get; set; }
        public float FaceToTarget_DEG { get; set; }
        public float Loft_DEG { get; set; }
        public float Lie_DEG { get; set; }
        public float FAxis_DEG { get; set; }
        public float ClosureRate_DEGS { get; set; }
        public float FaceImpactHorizontal_MM { get; set; }
        public float FaceImpactVertical_MM { get; set; }
    }
}
