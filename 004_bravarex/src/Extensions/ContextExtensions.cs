using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.View;
using AndroidX.Core.Content;
using AndroidX.Core.OS;
using AndroidX.RecyclerView.Widget;
using Java.Util;

namespace bravarex.Extensions
{
    /// <summary>
    /// Context helpers for units, colours, toolbar buttons, links and locale.
    /// </summary>
    internal static class ContextExtensions
    {
        /// <summary>
        /// A fixed id lets Android save and restore this RecyclerView's scroll position; two such
        /// lists in one hierarchy would share it.
        /// </summary>
        private const int kCustomRecyclerId = 13034431;

        public static float ConvertDpToPx(this Context context, float dp)
        {
            // Scales by display density, e.g. 15dp is 45px at density 3.
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, context.Resources!.DisplayMetrics);
        }

        /**
         * For colours appropriate for a theme. Colour loaded is ready to use.
         */
        public static int GetARGBColour(this Context context, int colourId)
        {
            return ContextCompat.GetColor(context, colourId);
        }

        public static Color GetColour(this Context context, int colourId)
        {
            return new Color(context.GetARGBColour(colourId));
        }

        public static Button CreateTextToolbarButton(this Context context, int textResourceId)
        {
            ContextThemeWrapper buttonContext = new ContextThemeWrapper(context, Resource.Style.ButtonAppBarStyle);
            // The theme wrapper applies the app bar button style to this button.
            Button button = new Button(buttonContext, null, Resource.Attribute.actionButtonStyle);
            button.SetTextColor(context.GetColour(Resource.Color.colour_primary_text_color));
            button.SetTextSize(ComplexUnitType.Sp, 12f);
            button.SetText(textResourceId);
            return button;
        }

        public static ImageButton CreateIconToolbarButton(this Context context, int iconResourceId)
        {
            // Don't create as subclass to avoid "Subclassing ImageButton not allowed" warning about performance
            var contextThemeWrapper = new ContextThemeWrapper(context, Resource.Style.ImageButtonAppBarStyle);
            ImageButton imageButton = new ImageButton(contextThemeWrapper, null, Resource.Attribute.actionButtonStyle);
            imageButton.SetImageResource(iconResourceId);
            // 15dp of top and bottom padding, converted for the current screen.
            int vertical15dp = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 15f, context.Resources!.DisplayMetrics);
            imageButton.SetPadding(0, vertical15dp, 0, vertical15dp);
            return imageButton;
        }

        /**
         * Provide an ID on the RecyclerView to allow Android to restore the old scroll state.
         */
        public static RecyclerView CreateRecyclerViewSupportingStateRestoration(this Context context)
        {
            return new RecyclerView(context) { Id = kCustomRecyclerId };
        }

        /**
         * Such a RecyclerView listing the adapter's rows one under another.
         */
        public static RecyclerView CreateVerticalList(this Context context, RecyclerView.Adapter adapter)
        {
            var recycler = context.CreateRecyclerViewSupportingStateRestoration();
            recycler.SetLayoutManager(new LinearLayoutManager(context, LinearLayoutManager.Vertical, false));
            recycler.SetAdapter(adapter);
            return recycler;
        }

        /**
         * Takes the app to Google Play to show a specific package.
         */
        public static void LaunchAppStorePageFor(this Context context, string packageName)
        {
            string uri = "market://details?id=" + packageName;
            context.LaunchIntentWithUri(uri);
        }

        /**
         * Wrapper to start something that requires a URI, it takes a string to simplify
         * the construction
         */
        public static void LaunchIntentWithUri(this Context context, string? uri)
        {
            if(context != null)
            {
                var parsedUri = Android.Net.Uri.Parse(uri);
                var intent = new Intent(Intent.ActionView, parsedUri);
                // NewTask lets a non-activity context start the activity.
                intent.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(intent);
            }
        }

        /**
         * Figures out the users current language or location. Picks the first option given
         * to the app.
         */
        public static Locale GetUsersCurrentLocale(this Context context)
        {
            // Takes the first locale in the user's preference list; the list is assumed not to be
            // empty.
            return ConfigurationCompat.GetLocales(context.Resources!.Configuration)!.Get(0)!;
        }
    }
}
