namespace Zenlanix.Events
{
    /// <summary>
    /// Types of AR Lines
    /// </summary>
    public enum TypeOfLines
    {
        /// <summary>
        /// Names are also the identifiers for each line kind, so renaming one changes every place
        /// that uses it.
        /// </summary>
        Tracers,
        Distance,
        Dispersion,
        Offline,
        ApexGrid,
        Curve
    }
}
