/// <summary>
/// Holds BallSize, which FlightSimulationFSXPro scales by 0.7 for its downward ground raycast.
/// </summary>
public class GameConstants
{
    public const float BallSize = 0.03682907f;
}
