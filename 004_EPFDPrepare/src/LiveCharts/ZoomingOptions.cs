namespace LiveCharts
{
    /// <summary>
    /// Represents a zooming mode to use on a chart
    /// </summary>
    public enum ZoomingOptions
    {
        /// <summary>
        /// Zooming is disabled
        /// </summary>
        None,
        /// <summary>
        /// Only horizontal zooming
        /// </summary>
        X,
        /// <summary>
        /// Only vertical zooming
        /// </summary>
        Y,
        /// <summary>
        /// Horizontal and vertical zooming
        /// </summary>
        Xy
    }
}
