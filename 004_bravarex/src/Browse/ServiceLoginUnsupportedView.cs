/*
 * Builds in code a single centred text view that asks the user to update their system, naming the
 * minimum supported firmware; the text is rebuilt each time MinSupportedFirmware changes.
 */
using System;
using System.Collections.Generic;

using Android.Views;
using Android.OS;
using Android.Widget;

using bravarex.Core.Browse.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Browse
{
    class ServiceLoginUnsupportedView : BaseFragment<IServiceLoginViewModel>
    {
        /// <summary>
        /// Kept so the handler can update the text after creation.
        /// </summary>
        private TextView? messageLabel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            messageLabel = new TextView(Context)
            {
                LayoutParameters = new ViewGroup.LayoutParams((int)ViewGroup.LayoutParams.WrapContent, (int)ViewGroup.LayoutParams.WrapContent),
                Gravity = GravityFlags.Center
            };

            return messageLabel;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add("MinSupportedFirmware", () => UpdateUnsupportedMessage());
        }

        #region Help methods
        private void UpdateUnsupportedMessage()
        {
            // Changes that arrive before the view exists are ignored.
            if (messageLabel != null)
            {
                // The default text ends with the firmware value, so a value of 2.1 gives "Please
                // update your system to at least: 2.1"; TextProvider receives it as the default
                // for the key.
                messageLabel.Text = TextProvider.Text("Settings.ServiceLogin.UnsupportedMessage", "Please update your system to at least: " + ViewModel.MinSupportedFirmware);
            }
        }
        #endregion
    }
}
