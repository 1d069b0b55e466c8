namespace LiveCharts
{
    /// <summary>
    /// Choose what type of selection criteria is allowed by the charts tooltip
    /// </summary>
    public enum TooltipSelectionMode
    {
        /// <summary>
        /// Let the chart determine what a reasonable selection mode at the moment
        /// </summary>
        Auto,
        /// <summary>
        /// Forces the tooltip to only show information close the current tooltip sender.
        /// </summary>
        OnlySender,
        /// <summary>
        /// Shows data to the closes values on the X axis.
        /// </summary>
        SharedXValues,
        /// <summary>
        /// Shows data to the closes values on the Y axis.
        /// </summary>
        SharedYValues,
        /// <summary>
        /// Shows data to the closes values on the X axis, limited to the actual series for the event sender.
        /// </summary>
        SharedXInSeries,
        /// <summary>
        /// Shows data to the closes values on the Y axis, limited to the actual series for the event sender.
        /// </summary>
        SharedYInSeries
    }
}
