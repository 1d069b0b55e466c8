namespace LiveCharts
{
    /// <summary>
    /// Indicates legend position
    /// </summary>
    public enum LegendLocation
    {
        /// <summary>
        /// not shown
        /// </summary>
        None,
        /// <summary>
        /// top
        /// </summary>
        Top,
        /// <summary>
        /// bottom
        /// </summary>
        Bottom,
        /// <summary>
        /// left
        /// </summary>
        Left,
        /// <summary>
        /// right
        /// </summary>
        Right
    }
}
