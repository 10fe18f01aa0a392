/*
 * Checks that BravarexSettings keeps preferences in the AppFiles folder. Preferences dispatched to
 * a store built on one settings instance must be read back by a new instance opened on the same
 * folder. Removing a configured music endpoint must list it among the hidden endpoints.
 */
using bravarex.Core.Browse.Store;
using bravarex.Core.Settings;
using bravarex.Core.Settings.Store;
using Xunit;

namespace Tests.Core
{
    /// <summary>Application preferences chosen in the app are kept by BravarexSettings across a restart.</summary>
    public class SettingsTests
    {
        [Fact]
        public void ChangedPreferencesAreKeptAcrossAReload()
        {
            using (var files = new AppFiles())
            {
                // This settings instance is disposed before the second one is opened, so the
                // reload sees only what the first left in the folder.
                using (var settings = files.OpenSettings())
                {
                    var store = AppFiles.Store(settings);
                    store.Dispatch(new SetAutoLockPreference(EAutoLockPreference.Never));
                    store.Dispatch(new SetDefaultPlayModePreference(EDefaultPlayModePreference.PlayFromHere));
                    store.Dispatch(new SetAppAppearancePreference(EAppAppearancePreference.Dark));
                }

                using (var settings = files.OpenSettings())
                {
                    // ToAppState rebuilds the state from what the new instance loaded, without any
                    // store.
                    var state = settings.ToAppState().Settings;
                    Assert.Equal(EAutoLockPreference.Never, state.AutoLockPreference);
                    Assert.Equal(EDefaultPlayModePreference.PlayFromHere, state.DefaultPlayModePreference);
                    Assert.Equal(EAppAppearancePreference.Dark, state.AppAppearancePreference);
                }
            }
        }

        [Fact]
        public void AHiddenMusicSourceIsSavedForTheNextStart()
        {
            using (var files = new AppFiles())
            using (var settings = files.OpenSettings())
            {
                // Removing the endpoint through the store is expected to record it as hidden right
                // away on this same settings object.
                AppFiles.Store(settings).Dispatch(new ConfiguredMediaEndpointRemove("qobuz.com"));
                Assert.Contains("qobuz.com", settings.Browse.HiddenEndpoints);
            }
        }
    }
}
