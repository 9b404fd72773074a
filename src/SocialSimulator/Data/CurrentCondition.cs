namespace SocialSimulator.Data
{
    /// <summary>
    /// Object that stores the current condition information
    /// </summary>
    public class CurrentCondition
    {
        // original condition
        public Condition BaseCondition;
        // time left to last, in ticks
        public long Duration;
        // the duration of the condition when it was initiated
        public long CalculatedDuration;

        /// <summary>
        /// Clones the current condition object.
        /// </summary>
        /// <returns>The cloned object</returns>
        internal CurrentCondition Clone()
        {
            // The clone shares the same BaseCondition instance and copies the remaining
            // Duration and the CalculatedDuration.
            return new CurrentCondition { BaseCondition = BaseCondition, Duration = Duration, CalculatedDuration = CalculatedDuration };
        }
    }
}
