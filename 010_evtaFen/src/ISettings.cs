namespace evtaFen
{
    /// <summary>
    /// A key/value settings store
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Get the JSON representation of the settings.
        /// </summary>
        string ToJson { get; }

        /// <summary>
        /// Gets a setting value for a given key
        /// </summary>
        /// <param name="aKey">The key to look up</param>
        /// <param name="aDefault">A default value to use if the key doesn't exist</param>
        /// <returns>Either the current value or the given default</returns>
        T GetValueOrDefault<T>(string aKey, T aDefault);

        /// <summary>
        /// Set or update a value for a given key
        /// </summary>
        /// <param name="aKey">A key to find the value for</param>
        /// <param name="aValue">The value to set</param>
        void AddOrUpdateValue<T>(string aKey, T aValue);

        /// <summary>
        /// Save all uncommitted changes
        /// </summary>
        void Flush();
    }
}
