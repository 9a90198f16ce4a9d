namespace Zenlanix.Flight
{
    /// <summary>
    /// Otpions for the line visualization during the flight
    /// </summary>
    public enum LineRenderingType { IsometricViewLine, RangeViewLine, FlightViewLine }
}
