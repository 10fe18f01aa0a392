using CyreTro.Os.App;
using System;
using System.Threading.Tasks;

namespace evtaFen
{
    ///<summary>
    ///Secure extension for settings
    ///</summary>
    public interface ISecureSettings : ISettings
    {
        /// <summary>
        /// Retrieves encrypted value stored with field key. 
        /// If no value is stored, the default value is returned
        /// </summary>
        /// <param name="key">Key under which the value is stored</param>
        /// <param name="defaultValue">The value to return if no value exists for given key</param>
        /// <returns>The existing value or default value if null</returns>
        string GetValueOrDefaultDecrypted(string key, string defaultValue);

        /// <summary>
        /// Encrypt and save value action on current settings implementation
        /// </summary>
        /// <param name="key">Key under which the value is stored</param>
        /// <param name="value">The value to store</param>
        void AddOrUpdateValueEncrypted(string key, string value);
    }

    /// <summary>
    /// The secure settings will encrypt the settings with a private and public key.
    /// This class extends the functionality of the settings class.
    /// </summary>
    public class SecureSettings : ISecureSettings
    {
        private readonly ISettings settings;
        /// <summary>
        /// The key pair is awaited only when first needed. The first encrypted read or write blocks
        /// on Result until the task completes, and a faulted task surfaces there as an
        /// AggregateException.
        /// </summary>
        private readonly Task<IKeyPair> keyPairTask;

        ///<summary>
        ///Initialize a secure settings that wraps an existing ISettings implementations
        ///</summary>
        ///<param name="settings">The existing settings implementation</param>
        ///<param name="keyPairTask">The task that will give the key pair</param>
        public SecureSettings(ISettings settings, Task<IKeyPair> keyPairTask)
        {
            this.settings = settings;
            this.keyPairTask = keyPairTask;
        }

        ///<summary>
        ///Retrieves strongly typed values from the settings by specifying the type, key, and default.
        ///</summary>
        ///<param name="key">Key under which the value is stored</param>
        ///<param name="defaultValue">The value to return if no value exists for given key</param>
        ///<returns>The existing value or default value if null</returns>
        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            return settings.GetValueOrDefault(key, defaultValue);
        }

        ///<summary>
        ///Saves strongly typed values to the settings by specifying the type, key, and value.
        ///</summary>
        ///<param name="key">Key under which the value is stored</param>
        ///<param name="value">The value to store</param>
        public void AddOrUpdateValue<T>(string key, T value)
        {
            settings.AddOrUpdateValue(key, value);
        }

        ///<summary>
        ///Flush settings to file system
        ///</summary>
        public void Flush()
        {
            settings.Flush();
        }

        /// <summary>
        /// Get the JSON representation of the settings file.
        /// </summary>
        public string ToJson
        {
            get
            {
                return settings.ToJson;
            }
        }

        ///<summary>
        /// Retrieves encrypted value
        /// If value not exists, returns default
        ///</summary>
        ///<param name="key">Key under which the value is stored</param>
        ///<param name="defaultValue">The value to return if no value exists for given key</param>
        ///<returns>The existing value or default value if null</returns>
        public string GetValueOrDefaultDecrypted(string key, string defaultValue)
        {
            // The raw stored text is the base64 ciphertext written by AddOrUpdateValueEncrypted.
            var encrpytedValue = this.GetValueOrDefault(key, defaultValue);

            // A missing key returns the default unchanged, so it is caught here without
            // decrypting. A stored value that happens to equal the default is also returned as is.
            if(encrpytedValue == defaultValue)
            {
                return defaultValue;
            }

            //decode from base64 to byte array
            var encryptedBytes = Convert.FromBase64String(encrpytedValue);

            //decrypt the bytes of encrypted value
            return EncryptionHelpers.RsaDecryptBytes(this.keyPairTask.Result.PrivateKey, encryptedBytes);               
        }

        ///<summary>
        ///Encrypt and save value action on current settings implementation 
        ///</summary>
        ///<param name="key">Key under which the value is stored</param>
        ///<param name="value">The value to store</param>
        public void AddOrUpdateValueEncrypted(string key, string value)
        {
            //encrypt value with public key
            var encrypted = EncryptionHelpers.RsaEncryptString(this.keyPairTask.Result.PublicKey, value);

            //encode into base64 
            var encodedValue = Convert.ToBase64String(encrypted);

            // Stored through the ordinary path, so it is persisted like any other string. Reading
            // it with GetValueOrDefault returns the base64 text, not the plaintext.
            this.AddOrUpdateValue(key, encodedValue);
        }      
    }
}
