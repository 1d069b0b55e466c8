// Stand-in for LiveCharts.Configurations.CartesianMapper<T> of the LiveCharts chart library:
// maps each value of a series to its X and Y.
using System;

namespace LiveCharts.Configurations
{
    public class CartesianMapper<T> : IPointMapper
    {
        private Func<T, double> _x;
        private Func<T, double> _y;

        public CartesianMapper<T> X(Func<T, double> x)
        {
            _x = x;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> y)
        {
            _y = y;
            return this;
        }

        bool IPointMapper.Map(object value, int index, out double x, out double y)
        {
            x = index;
            y = 0;
            if (!(value is T v)) return false;
            if (_x != null) x = _x(v);
            if (_y != null) y = _y(v);
            return true;
        }
    }

    /// <summary>Lets the chart map values of any type.</summary>
    internal interface IPointMapper
    {
        bool Map(object value, int index, out double x, out double y);
    }
}
