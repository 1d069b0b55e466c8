using LiveCharts.Helpers;
using System.Collections.Generic;

namespace LiveCharts
{
    /// <summary>
    /// Axis window interface, a window is just a subscope of your axis values, it does not change your axis.MinValue, and axis.MaxValue
    /// properties.
    /// A window returns a collection of values in a specific position, for example you can create a window responsible 
    /// of returning 3 values on month, 30 values on day and 720 values on hour. That can be arranged in an 
    /// axis separator
    /// This interface jus provides a helper contract in case you want to use a window on a defined axis, but you may define
    /// a window any time any where.
    /// </summary>
    public interface IAxisWindow
    {
        /// <summary>
        /// Gets the minimum width of the separator.
        /// </summary>
        double MinimumSeparatorWidth { get;}
        /// <summary>
        /// Returns true if passed value is considered a header
        /// </summary>
        /// <param name="x">x value</param>
        /// <returns></returns>
        bool IsHeader(double x);
        /// <summary>
        /// Returns true if passed value is considered a separator
        /// </summary>
        /// <param name="x">x value</param>
        /// <returns></returns>
        bool IsSeparator(double x);
        /// <summary>
        /// Gets a formatted label, path double argument as axis mark
        /// </summary>
        /// <param name="x">point to format</param>
        /// <returns></returns>
        string FormatAxisLabel(double x);
        /// <summary>
        /// Tries to get x values where separators should be placed
        /// </summary>
        /// <param name="indices"></param>
        /// <param name="maximumSeparatorcount"></param>
        /// <param name="separatorIndices"></param>
        /// <returns></returns>
        bool TryGetSeparatorIndices(IEnumerable<double> indices, int maximumSeparatorcount, out IEnumerable<double> separatorIndices);
    }
}
