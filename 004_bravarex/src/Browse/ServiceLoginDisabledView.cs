/*
 * Builds in code a single centred text view telling the user that the service has to be enabled
 * before use; the text comes from TextProvider under a fixed key, with an English default, and no
 * view model property changes it.
 */
using System.Collections.Generic;

using Android.Views;
using Android.OS;
using Android.Widget;
using bravarex.Core.Browse.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Browse
{
    class ServiceLoginDisabledView : BaseFragment<IServiceLoginViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view wraps its content and centres the text within its own bounds.
            var textView = new TextView(Context)
            {
                LayoutParameters = new ViewGroup.LayoutParams((int) ViewGroup.LayoutParams.WrapContent, (int) ViewGroup.LayoutParams.WrapContent),
                Gravity = GravityFlags.Center,
                Text = TextProvider.Text("Settings.ServiceLogin.DisabledMessage", "You must enable this service on your system to use it.\nYou can enable it via Konfig or the Peldevio website")
            };

            return textView;
        }

        /// <summary>
        /// No handlers, since the message is fixed.
        /// </summary>
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, System.Action> propertyChangeHandlers) {}
    }
}
