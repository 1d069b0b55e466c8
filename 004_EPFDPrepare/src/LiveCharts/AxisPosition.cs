namespace LiveCharts
{
    /// <summary>
    /// Axis perspective
    /// </summary>
    public enum AxisPosition
    {
        /// <summary>
        /// The axis is located in the left side or bottom side of the chart
        /// </summary>
        LeftBottom,
        /// <summary>
        /// The axis is located in the rigth side or top side of the chart
        /// </summary>
        RightTop
    }
}
