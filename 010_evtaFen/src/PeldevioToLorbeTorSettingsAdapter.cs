using CyreTro.Os.App;

namespace evtaFen
{
    /// <summary>
    /// Adapter for peldevio ISettings to CyreTro ISettings
    /// </summary>
    public class PeldevioToLorbeTorSettingsAdapter : CyreTro.Os.App.ISettings, CyreTro.Os.App.IWriteableSettings
    {
        private ISettings settings;

        /// <summary>
        /// Construct from peldevio settings
        /// </summary>
        /// <param name="settings">settings database to wrap</param>
        public PeldevioToLorbeTorSettingsAdapter(ISettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Indexer to retrieve the value for a setting key
        /// </summary>
        /// <param name="key">key name for setting</param>
        /// <returns>string value of setting, or empty string if the key is unknown</returns>
        public string this[string key]
        {
            get
            {
                // An unknown key reads as an empty string, so callers cannot tell a missing key
                // from one stored as an empty string.
                return settings.GetValueOrDefault<string>(key, string.Empty);
            }
        }

        /// <summary>
        /// Function to set a key to a given value (thin wrapper around settings)
        /// </summary>
        /// <param name="key">key name for setting</param>
        /// <param name="value">value to assign to the key</param>
        public void Set(string key, string value)
        {
            // Only the string overload is used, so values written here always reach the wrapped
            // store as strings.
            settings.AddOrUpdateValue<string>(key, value);
        }
    }
}
