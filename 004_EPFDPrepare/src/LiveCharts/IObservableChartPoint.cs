using System;

namespace LiveCharts
{
    /// <summary>
    /// Checks if a chart point could be observable for property changes
    /// </summary>
    [Obsolete("Use INotifyPropertyChangedInstead")]
    public interface IObservableChartPoint
    {
        /// <summary>
        /// This event will be called when this point changes, and it is restarted from configuration 
        /// </summary>
        event Action PointChanged;
    }
}
