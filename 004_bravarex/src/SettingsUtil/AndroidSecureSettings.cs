// Settings whose encrypted values go through the Android encryption provider.
using evtaFen;

namespace bravarex.SettingsUtil
{
    /// <summary>
    /// Plain members pass straight to the wrapped settings. Only the Encrypted and Decrypted
    /// methods go through the provider, so a value written with AddOrUpdateValueEncrypted must be
    /// read back with GetValueOrDefaultDecrypted.
    /// </summary>
    internal class AndroidSecureSettings : ISecureSettings
    {
        private readonly ISettings iSettings;
        private readonly AndroidEncryptionProvider iEncryptionProvider;

        public AndroidSecureSettings(ISettings aSettings, AndroidEncryptionProvider aEncryptionProvider)
        {
            iSettings = aSettings;
            iEncryptionProvider = aEncryptionProvider;
        }

        public string ToJson => iSettings.ToJson;

        public T GetValueOrDefault<T>(string aKey, T aDefault) => iSettings.GetValueOrDefault(aKey, aDefault);

        public void AddOrUpdateValue<T>(string aKey, T aValue) => iSettings.AddOrUpdateValue(aKey, aValue);

        public void Flush() => iSettings.Flush();

        public string GetValueOrDefaultDecrypted(string aKey, string aDefault)
        {
            var encrypted = iSettings.GetValueOrDefault(aKey, aDefault);
            // A stored value equal to the default comes back as is, without decryption. With a
            // null default, a missing key gives null, which the key pair generator tests for.
            return encrypted == aDefault ? aDefault : iEncryptionProvider.Decrypt(encrypted);
        }

        public void AddOrUpdateValueEncrypted(string aKey, string aValue)
        {
            iSettings.AddOrUpdateValue(aKey, iEncryptionProvider.Encrypt(aValue));
        }
    }
}
