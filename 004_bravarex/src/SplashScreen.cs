namespace bravarex;

using Android.App;
using MvvmCross.Platforms.Android.Views;

/// <summary>
/// Launcher activity; NoHistory takes it off the back stack once it has navigated away.
/// </summary>
[Activity(
    Label = "Peldevio"
    , MainLauncher = true
    , Theme = "@style/AppTheme"
    , NoHistory = true)]
public class SplashScreen : MvxStartActivity
{
    public SplashScreen() : base(Resource.Layout.activity_splash)
    {
    }
}
