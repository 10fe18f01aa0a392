// The app's RSA key pair, made once and kept encrypted in the secure settings.
// Keys are DER: SubjectPublicKeyInfo (public) and PKCS#8 (private), as EncryptionHelpers reads them.
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CyreTro.Os.App;
using evtaFen;

namespace bravarex.SettingsUtil
{
    /// <summary>
    /// The stored pair is returned when both halves are present. Otherwise a new 2048-bit RSA pair
    /// is made, stored and returned.
    /// </summary>
    internal class AndroidKeyPairGenerator
    {
        private const string kPublicKeySetting = "bravarex.SettingsUtil.PublicKey";
        private const string kPrivateKeySetting = "bravarex.SettingsUtil.PrivateKey";
        private readonly ISecureSettings iSecureSettings;

        public AndroidKeyPairGenerator(ISecureSettings aSecureSettings)
        {
            iSecureSettings = aSecureSettings;
        }

        public Task<IKeyPair> GetKeyPair()
        {
            // The settings reads, the decryption and any key generation all run on the thread
            // pool, off the caller's thread.
            return Task.Run<IKeyPair>(() =>
            {
                var publicKey = iSecureSettings.GetValueOrDefaultDecrypted(kPublicKeySetting, null);
                var privateKey = iSecureSettings.GetValueOrDefaultDecrypted(kPrivateKeySetting, null);
                // A single stored half is not used: a new pair is made and both halves are
                // rewritten.
                if (publicKey != null && privateKey != null)
                {
                    // The stored text is Base64 of the DER bytes written below.
                    return new KeyPair(Convert.FromBase64String(publicKey), Convert.FromBase64String(privateKey));
                }

                using var rsa = RSA.Create(2048);
                // The DER bytes are kept as Base64 text, because the secure settings methods take
                // and return strings.
                var keyPair = new KeyPair(rsa.ExportSubjectPublicKeyInfo(), rsa.ExportPkcs8PrivateKey());
                iSecureSettings.AddOrUpdateValueEncrypted(kPublicKeySetting, Convert.ToBase64String(keyPair.PublicKey));
                iSecureSettings.AddOrUpdateValueEncrypted(kPrivateKeySetting, Convert.ToBase64String(keyPair.PrivateKey));
                iSecureSettings.Flush();
                return keyPair;
            });
        }

        private class KeyPair : IKeyPair
        {
            public KeyPair(byte[] aPublicKey, byte[] aPrivateKey)
            {
                PublicKey = aPublicKey;
                PrivateKey = aPrivateKey;
            }

            public byte[] PublicKey { get; }
            public byte[] PrivateKey { get; }
        }
    }
}
