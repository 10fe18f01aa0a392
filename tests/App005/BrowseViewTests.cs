// The Browse tab of the started app as the user sees it: its sources in their groups, and a source switched off and on on "Music Sources".
using System.Linq;
using Android.Views;
using Android.Widget;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class BrowseViewTests
    {
        private readonly AppFixture iApp;

        public BrowseViewTests(AppFixture aApp) { iApp = aApp; }

        // The toolbar's settings button, which opens "Music Sources", and a tap on a source's row there.
        private void ToggleOnMusicSources(string aSource, bool aChecked)
        {
            var toolbar = (ViewGroup)iApp.Shown("#rhs_tool");
            iApp.OnMain(() => toolbar.GetChildAt(0).PerformClick());
            iApp.Shown("Music Sources");
            iApp.Tap(aSource);
            var row = (ViewGroup)iApp.Find(aSource).Parent;
            iApp.WaitFor(() => row.FindViewById<Switch>(bravarex.Resource.Id.settingsSwitch).Checked == aChecked);
            iApp.Back();
            iApp.Gone("Music Sources");
        }

        [Fact]
        public void TheSourcesAreListedInTheirGroupsAndOneSwitchesOffAndOnAgain()
        {
            iApp.Home("Browse");
            // A second pick of the tab returns it to its list of sources.
            iApp.Tab("Browse");
            iApp.Shown("Music Store", 20);
            var texts = iApp.Texts();
            Assert.Equal(new[] { "Peldevio", "Internet Radio", "Music Streaming", "Local Servers" }, iApp.Views().Where(v => v.Id == bravarex.Resource.Id.blurbText).Select(v => ((TextView)v).Text));
            Assert.Single(texts, "Music Store");
            Assert.Contains("TIDAL", texts);

            ToggleOnMusicSources("Music Store", false);
            iApp.Gone("Music Store");
            Assert.DoesNotContain("Local Servers", iApp.Texts());

            ToggleOnMusicSources("Music Store", true);
            iApp.Shown("Music Store");
            Assert.Single(iApp.Texts(), "Music Store");
        }
    }
}
