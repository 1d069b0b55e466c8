namespace LiveCharts
{
    /// <summary>
    /// Specify series orientation behavior
    /// </summary>
    public enum SeriesOrientation
    {
        /// <summary>
        /// Horizontal and vertical series are affected
        /// </summary>
        All,
        /// <summary>
        /// Only horizontal series are affected
        /// </summary>
        Horizontal,
        /// <summary>
        /// Only vertical series are affected
        /// </summary>
        Vertical
    }
}
