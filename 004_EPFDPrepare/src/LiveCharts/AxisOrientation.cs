namespace LiveCharts
{
    /// <summary>
    /// Axis orientation enum
    /// </summary>
    public enum AxisOrientation
    {
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// X axis
        /// </summary>
        X,
        /// <summary>
        /// Y axis
        /// </summary>
        Y
    }
}
