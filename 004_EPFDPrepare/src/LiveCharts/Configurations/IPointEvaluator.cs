namespace LiveCharts.Configurations
{
    /// <summary>
    /// Represents a point evaluator, this is just a helper class to use internally
    /// </summary>
    public interface IPointEvaluator<in T>
    {
        /// <summary>
        /// Converts a generic value to a chart point
        /// </summary>
        /// <param name="key">point key</param>
        /// <param name="value">value to convert</param>
        /// <param name="point">point to fill</param>
        void Evaluate(int key, T value, ChartPoint point);
    }
}
