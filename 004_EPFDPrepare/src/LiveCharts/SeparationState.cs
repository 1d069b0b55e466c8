namespace LiveCharts
{
    /// <summary>
    /// Represents the animation status of an axis separator
    /// </summary>
    public enum SeparationState
    {
        /// <summary>
        /// The separator is being removed
        /// </summary>
        Remove,
        /// <summary>
        /// The separator is not changing
        /// </summary>
        Keep,
        /// <summary>
        /// The separator is entering
        /// </summary>
        InitialAdd
    }
}
