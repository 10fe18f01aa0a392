/*
 * A settings menu row fragment with a title and an option label; the Title and Option properties
 * read and write those labels directly.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace bravarex.Settings.Application
{
    /// <summary>
    /// Register gives the class a fixed Java type name, so layouts and Android can refer to it by
    /// that name.
    /// </summary>
    [Register("uk.co.peldevio.Peldevio.Settings.Application.ApplicationMenuEntry")]
    internal class ApplicationMenuEntry : Fragment
    {
        private TextView titleLabel;
        private TextView optionLabel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_app_settings_item, container, attachToRoot: false);

            titleLabel = view.FindViewById<TextView>(Resource.Id.label_settings_item_title);
            optionLabel = view.FindViewById<TextView>(Resource.Id.label_settings_item_option);

            return view;
        }

        public string Title
        {
            get => titleLabel?.Text;
            // Before OnCreateView has run the label is null, so a value set here is dropped rather
            // than stored, and the getter returns null.
            set
            {
                if (titleLabel is not null)
                {
                    titleLabel.Text = value;
                }
            }
        }

        public string Option
        {
            get => optionLabel?.Text;
            set
            {
                if (optionLabel is not null)
                {
                    optionLabel.Text = value;
                }
            }
        }
    }
}
