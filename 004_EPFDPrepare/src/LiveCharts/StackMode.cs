namespace LiveCharts
{
    /// <summary>
    /// The stack mode
    /// </summary>
    public enum StackMode
    {
        /// <summary>
        /// Shows the relative values of the points. (Values on points are associated from the bottom series to the top series)
        /// </summary>
        Values,
        /// <summary>
        /// Shows the relative percentages of the points. (Values on points are associated from the bottom series to the top series)
        /// </summary>
        Percentage
    }
}
