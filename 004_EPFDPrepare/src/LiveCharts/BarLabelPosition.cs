using System;

namespace LiveCharts
{
    /// <summary>
    /// Bar label position enumerator
    /// </summary>
    public enum BarLabelPosition
    {
        /// <summary>
        /// Shows label on top of the bar, or outside when bar is two small
        /// </summary>
        Top,
        /// <summary>
        /// Shows label in the center of the bar, when widht is not enough it'll try to show it as Parallel, otherwise it will remain hidden
        /// </summary>
        [Obsolete("Instead use BarLabelPosition.Parallel")]
        Merged,
        /// <summary>
        /// Shows label as Merged position, but it will try to align to left, right, center, or up and Down.
        /// If there is not enough space it will be hidden.
        /// </summary>
        Parallel,     
        /// <summary>
        /// Shows label vertically if possible, otherwise will be hidden.
        /// </summary>
        Perpendicular
    }
}
