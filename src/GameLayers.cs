/// <summary>
/// Maps layer names to Unity layer indices 0 through 19; indices 3, 6 and 7 have no entry, so
/// casting those to Layer yields no named member.
/// </summary>
public class GameLayers
{
    public enum Layer : int
    {
        Default = 0,
        TransparentFX = 1,
        IgnoreRaycast = 2,
        Water = 4,
        UI = 5,
        PostProcessing = 8,
        IsometricView = 9,
        HittingView = 10,
        ScreenshotView = 11,
        VolumetricLight = 12,
        Geometry = 13,
        FlightViewSide = 14,
        FlightViewTop = 15,
        Heatmap = 16,
        Hole = 17,
        IsometricViewSide = 18,
        IsometricViewFloor = 19
    }
}
