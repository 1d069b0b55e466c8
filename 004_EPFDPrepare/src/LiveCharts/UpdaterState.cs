namespace LiveCharts
{
    /// <summary>
    /// Represents the charts updater state.
    /// </summary>
    public enum UpdaterState
    {
        /// <summary>
        /// There is a running task on the charts updater
        /// </summary>
        Running,
        /// <summary>
        /// The charts updater is paused.
        /// </summary>
        Paused
    }
}
