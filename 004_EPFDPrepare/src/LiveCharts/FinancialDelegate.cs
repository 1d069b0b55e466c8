namespace LiveCharts
{
    /// <summary>
    /// Compares a point with the point before it
    /// </summary>
    /// <param name="current">current point</param>
    /// <param name="prior">previous point</param>
    /// <returns></returns>
    public delegate bool FinancialDelegate(ChartPoint current, ChartPoint prior);
}
