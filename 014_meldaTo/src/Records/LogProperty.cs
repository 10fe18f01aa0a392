namespace meldaTo.Records
{
    /// <summary>
    /// Represents a log record property.
    /// </summary>
    public class LogProperty : ILogProperty
    {
        string iKey;
        object iValue;

        /// <summary>
        /// Gets or sets a string key for the log property.
        /// </summary>
        /// <value>
        /// A string containing the key.
        /// </value>
        public string Key
        {
            get
            {
                return iKey;
            }
            set
            {
                iKey = value;
            }
        }

        /// <summary>
        /// Gets or sets the value for the log property.
        /// </summary>
        /// <value>
        /// Any object the log property is associated with.
        /// </value>
        public object Value
        {
            get
            {
                return iValue;
            }
            set
            {
                iValue = value;
            }
        }
    }
}
