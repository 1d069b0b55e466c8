namespace LiveCharts
{
    /// <summary>
    /// Pie chart label position
    /// </summary>
    public enum PieLabelPosition
    {
        /// <summary>
        /// Label is shown inside pie slice
        /// </summary>
        InsideSlice, 
        /// <summary>
        /// Label is shown out side pie slice.
        /// </summary>
        OutsideSlice
    }
}
