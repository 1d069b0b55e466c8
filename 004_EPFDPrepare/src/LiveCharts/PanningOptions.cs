namespace LiveCharts
{
    /// <summary>
    /// Panning options enumerator
    /// </summary>
    public enum PanningOptions
    {
        /// <summary>
        /// Value not set
        /// </summary>
        Unset,
        /// <summary>
        /// Panning is disabled
        /// </summary>
        None,
        /// <summary>
        /// Only horizontal panning
        /// </summary>
        X,
        /// <summary>
        /// Only vertical panning
        /// </summary>
        Y,
        /// <summary>
        /// Horizontal and vertical panning
        /// </summary>
        Xy
    }
}
