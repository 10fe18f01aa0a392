// Encrypts setting values with an AES key that belongs to the app.
using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using evtaFen;

namespace bravarex.SettingsUtil
{
    internal class AndroidEncryptionProvider
    {
        private const string kKeySetting = "bravarex.SettingsUtil.EncryptionKey";
        private readonly byte[] iKey;

        // The key is made on first use and kept in the app's settings (the host here has no Android key store).
        public AndroidEncryptionProvider(Context aContext, ISettings aSettings)
        {
            var stored = aSettings.GetValueOrDefault<string>(kKeySetting, null);
            if (stored == null)
            {
                iKey = RandomNumberGenerator.GetBytes(32);
                aSettings.AddOrUpdateValue(kKeySetting, Convert.ToBase64String(iKey));
                aSettings.Flush();
            }
            else
            {
                iKey = Convert.FromBase64String(stored);
            }
        }

        // Base64 of the IV followed by the cipher text.
        public string Encrypt(string aValue)
        {
            using var aes = Aes.Create();
            aes.Key = iKey;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(aValue), aes.IV);
            var result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return Convert.ToBase64String(result);
        }

        public string Decrypt(string aValue)
        {
            var bytes = Convert.FromBase64String(aValue);
            using var aes = Aes.Create();
            aes.Key = iKey;
            var ivLength = aes.BlockSize / 8;
            return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(ivLength), bytes.AsSpan(0, ivLength)));
        }
    }
}
