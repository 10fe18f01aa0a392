namespace bravarex;

using Android.Content;
using CyreTro.Os.App;
using bravarex.Core.Browse.Spotify;
using bravarex.Extensions;

/// <summary>
/// Sends Spotify actions to the OS to handle
/// </summary>
internal class SpotifyLinkHandlerAndroid : ISpotifyLinkHandler
{
    /// <summary>
    /// Package name used for the install check, the launch intent and the store page.
    /// </summary>
    const string kSpotifyAndroidPackageName = "com.spotify.music";
    const string kSpotifyConnectLearnMoreUrl = "https://spotify.com/connect";

    private readonly Context applicationContext;

    public SpotifyLinkHandlerAndroid(Context applicationContext)
    {
        Do.Assert(applicationContext != null);

        this.applicationContext = applicationContext!;

        // Registers itself with SpotifyManager as soon as it is constructed.
        SpotifyManager.SetSpotifyLinkHandler(this);
    }

    /// <summary>
    /// Open a given Spotify URL
    /// </summary>
    /// <param name="uri"></param>
    public void OpenSpotifyUrl(string uri)
    {
        applicationContext.LaunchIntentWithUri(uri);
    }

    /// <summary>
    /// Check if the Spotify app is installed
    /// Does NOT verify that user is signed into Spotify.
    /// </summary>
    /// <returns></returns>
    public bool IsSpotifyInstalled()
    {
        // Any exception, including the package not being found, counts as not installed.
        try
        {
            // Needs at least one activity; a null manager, package or activity list gives false.
            return applicationContext.PackageManager
                            ?.GetPackageInfo(kSpotifyAndroidPackageName, Android.Content.PM.PackageInfoFlags.Activities)
                            ?.Activities?.Count > 0;
        }
        catch
        {}

        return false;
    }

    /// <summary>
    /// Open the Spotify app on device
    /// </summary>
    public void OpenSpotifyApp()
    {
        // The intent is null when no launchable activity exists, and then nothing happens.
        var intent = applicationContext.PackageManager.GetLaunchIntentForPackage(kSpotifyAndroidPackageName);

        if (intent != null)
        {
            applicationContext.StartActivity(intent);
        }
    }

    /// <summary>
    /// Open the Spotify page in the app store
    /// </summary>
    public void OpenSpotifyInstallPage()
    {
        applicationContext.LaunchAppStorePageFor(kSpotifyAndroidPackageName);
    }

    /// <summary>
    /// Open the supplied web browser
    /// </summary>
    public void OpenConnectHelpPage()
    {
        applicationContext.LaunchIntentWithUri(kSpotifyConnectLearnMoreUrl);
    }
}
