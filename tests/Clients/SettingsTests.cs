/*
 * Settings are kept in a JSON file inside a folder of their own under the temp path, and each test
 * opens the file, writes, disposes and opens it again. Open creates the folder and settings.json
 * when missing and returns a fresh Settings over them on each call, so a value read in a second
 * using block can only have come from the file. SecureSettings sits on top of the same Settings
 * with an RSA key pair, and Dispose deletes the folder with everything in it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.Xen;
using CyreTro.Xen.Storage;
using evtaFen;
using meldaTo;
using Xunit;

namespace Tests.Clients
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps the tests' files apart, since xUnit creates one
        /// instance for each test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid());
        private readonly FileSystem fileSystem = new FileSystem(new CyreTro.Xen.Environment(new AssemblyInfo(typeof(SettingsTests).Assembly), EPlatform.Android));

        private Settings Open()
        {
            Directory.CreateDirectory(folder);
            // OpenIfExists keeps a file that was written beforehand, as the second test needs, and
            // Result blocks on each async call.
            var file = fileSystem.GetFolderFromPathAsync(folder).Result.CreateFileAsync("settings.json", EFileSystemCollisionOption.OpenIfExists).Result;
            return new Settings(fileSystem, new Log(), file);
        }

        [Fact]
        public void SettingsSurviveSaveAndReload()
        {
            using (var settings = Open())
            {
                settings.AddOrUpdateValue("room", "Kitchen");
                settings.AddOrUpdateValue("volumeLimit", 60);
                settings.AddOrUpdateValue("access", EFileAccessMode.ReadAndWrite);
            }

            // The second Settings reads the same file, so the values written in the first block
            // must be in it by the time that Settings is disposed.
            using (var settings = Open())
            {
                Assert.Equal("Kitchen", settings.GetValueOrDefault("room", ""));
                Assert.Equal(60, settings.GetValueOrDefault("volumeLimit", 0));
                Assert.Equal(EFileAccessMode.ReadAndWrite, settings.GetValueOrDefault("access", EFileAccessMode.Read));
                Assert.Equal("none", settings.GetValueOrDefault("missing", "none"));
                Assert.Contains("Kitchen", settings.ToJson);
            }
        }

        /// <summary>A file altered to name a type of the framework, which settings never hold, loads nothing.</summary>
        [Fact]
        public void AFileNamingATypeSettingsDoNotHoldLoadsNothing()
        {
            Directory.CreateDirectory(folder);
            // This content is written before Open, so the Settings loads it instead of an empty
            // file.
            File.WriteAllText(Path.Combine(folder, "settings.json"), "{ \"note\": { \"$type\": \"System.Text.StringBuilder, System.Private.CoreLib\", \"Capacity\": 64 } }");

            using (var settings = Open())
            {
                // The entry is expected to come back as null, the default given, rather than as an
                // object built from the named type.
                Assert.Null(settings.GetValueOrDefault<object>("note", null));
            }
        }

        private class KeyPair : IKeyPair
        {
            public byte[] PublicKey { get; set; }
            public byte[] PrivateKey { get; set; }
        }

        [Fact]
        public void SecureSettingsDecryptWhatTheyEncrypted()
        {
            var rsa = RSA.Create(2048);
            // Task.FromResult hands SecureSettings keys that are already available, and both
            // blocks use the same pair, so the second block can decrypt what the first one stored.
            var keys = Task.FromResult<IKeyPair>(new KeyPair { PublicKey = rsa.ExportSubjectPublicKeyInfo(), PrivateKey = rsa.ExportPkcs8PrivateKey() });
            using (var settings = Open())
            {
                new SecureSettings(settings, keys).AddOrUpdateValueEncrypted("refreshToken", "r-7f3a");
                // The plaintext value must not appear anywhere in the stored JSON.
                Assert.DoesNotContain("r-7f3a", settings.ToJson);
            }

            using (var settings = Open())
            {
                var secure = new SecureSettings(settings, keys);
                Assert.Equal("r-7f3a", secure.GetValueOrDefaultDecrypted("refreshToken", null));
                Assert.Equal("none", secure.GetValueOrDefaultDecrypted("accessToken", "none"));
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }
    }
}
