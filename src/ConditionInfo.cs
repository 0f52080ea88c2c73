namespace BootstrapperUI
{
    /// <summary>
    /// One bundle condition: a Burn condition and the message shown when it fails.
    /// </summary>
    public class ConditionInfo
    {
        /// <summary>
        /// Initializes a new instance of the ConditionInfo class.
        /// </summary>
        /// <param name="condition">Burn condition.</param>
        /// <param name="message">Message shown when it fails.</param>
        public ConditionInfo(string condition, string message)
        {
            this.Condition = condition;
            this.Message = message;
        }

        /// <summary>
        /// Gets the Burn condition.
        /// </summary>
        public string Condition { get; private set; }

        /// <summary>
        /// Gets the message shown when the condition fails.
        /// </summary>
        public string Message { get; private set; }
    }
}
