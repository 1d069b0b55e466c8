// Stand-in for the core types of the LiveCharts chart library (namespace LiveCharts): the series
// and values collections and the legend position that CombineEirpMasks uses.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>The series a chart draws, in drawing order.</summary>
    public class SeriesCollection : ObservableCollection<Wpf.Series>
    {
    }

    /// <summary>The values of one series; a mapper turns each into a point.</summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
    }

    public enum LegendLocation
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
    }
}
