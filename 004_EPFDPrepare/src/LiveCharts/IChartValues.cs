using LiveCharts.Configurations;
using LiveCharts.Definitions.Series;
using LiveCharts.Helpers;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LiveCharts
{
    /// <summary>
    /// Chart values is used to graph collections of generic values, chart values inherits from IList of T
    /// </summary>
    public interface IChartValues : INoisyCollection, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes this collection for the given view calling GetPoints(view)
        /// </summary>
        /// <param name="seriesView"></param>
        void Initialize(ISeriesView seriesView);
        /// <summary>
        /// Gets the courtain points (points wrapping the collection values)
        /// </summary>
        /// <param name="seriesView">series view that's if you want to retrieve points for</param>
        /// <returns></returns>
        IEnumerable<ChartPoint> GetPoints(ISeriesView seriesView);
        /// <summary>
        /// Initializes a visual step on the chart for the attached view
        /// </summary>
        /// <param name="seriesView">view to initialize step on</param>
        void InitializeStep(ISeriesView seriesView);
        /// <summary>
        /// Collects point visuals that are not being displayed anymore for the given view
        /// </summary>
        /// <param name="seriesView">view where previous visuals will be collected</param>
        void CollectGarbage(ISeriesView seriesView);
        /// <summary>
        /// Gets the values collection tracker
        /// </summary>
        /// <param name="view">View that tracker will bind with</param>
        /// <returns></returns>
        PointTracker GetTracker(ISeriesView view);
    }
}
