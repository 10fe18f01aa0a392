// The pins' pages as the user opens them from the Rooms tab: All Pins and Configure Pins say what the pins' state is,
// and pin rows show their pins' artwork.
using System.Linq;
using Android.Graphics.Drawables;
using Android.Widget;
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
            // Morning Jazz's image, the house's Jazz FM image, is 48 pixels square.
            bool ShowsThePinsImage() => iApp.Views().OfType<ImageView>().Any(i => i.Id == bravarex.Resource.Id.Artwork && i.Drawable is BitmapDrawable image && image.Bitmap.Width == 48);
            iApp.Eventually(ShowsThePinsImage);
            iApp.Tap("#RoomsSelected_AllPinsButton");
            iApp.Gone("#RoomsSelected_AllPinsButton");
            iApp.Eventually(ShowsThePinsImage);
            iApp.Back();
            iApp.Shown("#RoomsSelected_AllPinsButton");
        }
    }
}
