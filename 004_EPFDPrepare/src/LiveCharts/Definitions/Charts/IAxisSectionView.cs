using LiveCharts.Definitions.Series;
using LiveCharts.Events;

namespace LiveCharts.Definitions.Charts
{
    /// <summary>
    /// Defines an axis section view
    /// </summary>
    public interface IAxisSectionView
    {
        #region Properties and Events
        /// <summary>
        /// Gets or sets the chart axis section model
        /// </summary>
        AxisSectionCore Model { get; set; }
        /// <summary>
        /// Gets or sets the initial value of the axis section
        /// </summary>
        double Value { get; set; }
        /// <summary>
        /// Gets or sets the axis section width
        /// </summary>
        double SectionWidth { get; set; }
        /// <summary>
        /// Gets or sets the axis section offset from its value
        /// </summary>
        double SectionOffset { get; set; }
        /// <summary>
        /// Gets or sets whether the section should be draggable
        /// </summary>
        bool Draggable { get; set; }

        /// <summary>
        /// Gets or sets whether the animations are disable or enabled
        /// </summary>
        bool DisableAnimations { get; set; }

        /// <summary>
        /// Determines if the data label is visible or not
        /// </summary>
        bool DataLabel { get; set; }

        #endregion

        #region methods
        /// <summary>
        /// Draws or moves the view to its defined position on the chart.
        /// </summary>
        /// <param name="source">orientation of the axis that calls the method</param>
        /// <param name="axis">axis index where the method was called</param>
        void DrawOrMove(AxisOrientation source, int axis);
        /// <summary>
        /// Deletes the current view.
        /// </summary>
        void Remove();
        /// <summary>
        /// Returns its core element (chart axis section).
        /// </summary>
        /// <param name="axis">the axis on which the current application section view is applied</param>
        /// <param name="source">the axis orientation</param>
        /// <returns></returns>
        AxisSectionCore AsCoreElement(AxisCore axis, AxisOrientation source);
        #endregion
    }
}
