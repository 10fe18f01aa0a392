// The pins' pages as the user opens them from the Rooms tab: All Pins and Configure Pins say what the pins' state is,
// and pin rows show their pins' artwork.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics.Drawables;
using Android.Widget;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class PinsViewTests
    {
        private readonly AppFixture iApp;

        public PinsViewTests(AppFixture aApp) { iApp = aApp; }

        private string Text(string aSelector)
        {
            var view = (TextView)iApp.Shown(aSelector);
            return iApp.OnMain(() => view.Text);
        }

        /// <summary>Sets the Lounge's first pin, Morning Jazz, on the device itself with the artwork given, as another control point would.</summary>
        private void SetLoungesFirstPin(string aArtworkUri)
        {
            var pins = new TaskCompletionSource<IProxyPins>();
            iApp.Device("Lounge", r => (IDevice)r).Create<IProxyPins>(pins.SetResult, CancellationToken.None);
            Assert.True(pins.Task.Wait(TimeSpan.FromSeconds(5)));
            iApp.IoC.Resolve<IWatchableThread>().Execute(() => pins.Task.Result.Set(0, "tunein", "station", "http://127.0.0.1/radio/jazz", "Morning Jazz", null, false, aArtworkUri));
        }

        [Fact]
        public void TheKitchensAllPinsAndConfigurePinsSayItTakesNoPins()
        {
            iApp.Home("Rooms");
            iApp.Select("Kitchen");
            iApp.Tap("#RoomsSelected_AllPinsButton");
            iApp.Eventually(() => Text("#blurbText") == "This room doesn't take pins");
            iApp.Tap("Edit");
            iApp.Eventually(() => Text("#Message") == "This room doesn't take pins");
            iApp.Back();
            iApp.Gone("#Message");
            iApp.Back();
            iApp.Gone("#blurbText");
        }

        [Fact]
        public void PinRowsOnTheRoomPageAndAllPinsShowTheServedImageOfTheirPin()
        {
            iApp.Home("Rooms");
            iApp.Select("Lounge");
            // The house's Jazz FM image is 48 pixels square.
            SetLoungesFirstPin("http://127.0.0.1/art/jazz.png");
            bool ShowsThePinsImage() => iApp.Views().OfType<ImageView>().Any(i => i.Id == bravarex.Resource.Id.Artwork && i.Drawable is BitmapDrawable image && image.Bitmap.Width == 48);
            iApp.Eventually(ShowsThePinsImage);
            iApp.Tap("#RoomsSelected_AllPinsButton");
            iApp.Gone("#RoomsSelected_AllPinsButton");
            iApp.Eventually(ShowsThePinsImage);
            iApp.Back();
            iApp.Shown("#RoomsSelected_AllPinsButton");
            // The pin as house.json has it, with no artwork.
            SetLoungesFirstPin(null);
            iApp.Eventually(() => !ShowsThePinsImage());
        }
    }
}
