namespace LiveCharts
{
    /// <summary>
    /// Represents a scroll mode 
    /// </summary>
    public enum ScrollMode
    {
        /// <summary>
        /// No scroll permited
        /// </summary>
        None,
        /// <summary>
        /// X axis scrolling permited
        /// </summary>
        X,
        /// <summary>
        /// Y axis scrolling permited
        /// </summary>
        Y,
        /// <summary>
        /// X and Y axis scrolling permited
        /// </summary>
        XY
    }
}
