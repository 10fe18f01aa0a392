/*
 * Privacy settings screen with switches for analytics and crash reports, each with an explanatory
 * message, and a button that opens the privacy policy. User input flows out through view-model
 * commands: switch changes run the matching toggle command, and the button runs CommandViewPolicy.
 * State flows back through property-change handlers, which set each switch's checked state and its
 * message text. The view model opens the policy through ViewPrivacyPolicy on the invoker this
 * fragment registers when its view model is set.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Lifecycle;
using bravarex.Core.Settings.Privacy.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;

namespace bravarex.Settings.Privacy
{
    internal class PrivacyView : BaseFragment<IPrivacyViewModel>, View.IOnClickListener, CompoundButton.IOnCheckedChangeListener, IPrivacyPolicyWebViewInvoker
    {
        private Switch analyticsSwitch;
        private Switch crashReportsSwitch;
        private TextView analyticsMessage;
        private TextView crashReportsMessage;
        private Button privacyPolicyButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_settings_privacy, container, attachToRoot: false);

            analyticsSwitch = view.FindViewById<Switch>(Resource.Id.switch_analytics);
            analyticsMessage = view.FindViewById<TextView>(Resource.Id.label_switch_analytics_description);
            crashReportsSwitch = view.FindViewById<Switch>(Resource.Id.switch_crash_reports);
            crashReportsMessage = view.FindViewById<TextView>(Resource.Id.label_switch_crash_report_description);
            privacyPolicyButton = view.FindViewById<Button>(Resource.Id.text_button_view_privacy_policy);

            // The fragment is the single listener for both switches and the button, and tells them
            // apart by view Id.
            analyticsSwitch.SetOnCheckedChangeListener(this);
            crashReportsSwitch.SetOnCheckedChangeListener(this);
            privacyPolicyButton.SetOnClickListener(this);

            // Switch captions come from the text provider by key, with literal English text passed
            // alongside each key.
            analyticsSwitch.Text = TextProvider.Text("Settings.Privacy.Analytics.Title", "Help to improve the Peldevio app");
            crashReportsSwitch.Text = TextProvider.Text("Settings.Privacy.Crash.Title", "Send Crash Reports");

            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.SendAnalytics), UpdateAnalyticsDetails);
            propertyChangeHandlers.Add(nameof(ViewModel.SendCrashReports), UpdateCrashReportsDetails);
        }

        /// <summary>
        /// Registering here lets the view model reach ViewPrivacyPolicy; the null-conditional skips
        /// the call when ViewModel is null.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            ViewModel?.SetPrivacyPolicyWebViewInvoker(this);
        }

        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.text_button_view_privacy_policy)
            {
                ViewModel.CommandViewPolicy.ExecuteIfAble();
            }
        }

        /// <summary>
        /// Setting Checked from a property-change handler also fires this listener. Because the
        /// view model then already equals isChecked, no command runs, which stops a toggle from
        /// echoing back and flipping the value again. A user tap leaves the two different, for
        /// example view model false and switch now true, so the toggle command runs once.
        /// </summary>
        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            if (buttonView.Id == Resource.Id.switch_analytics)
            {
                if (ViewModel.SendAnalytics != isChecked)
                {
                    ViewModel.CommandToggleSendAnalytics.ExecuteIfAble();
                }
            }
            else if (buttonView.Id == Resource.Id.switch_crash_reports)
            {
                if (ViewModel.SendCrashReports != isChecked)
                {
                    ViewModel.CommandToggleSendCrashReports.ExecuteIfAble();
                }
            }
        }

        /// <summary>
        /// Opens the view model's PrivacyPolicyUrl through an intent; Context must be non-null when
        /// the view model calls this.
        /// </summary>
        public void ViewPrivacyPolicy() => Context.LaunchIntentWithUri(ViewModel.PrivacyPolicyUrl);

        private void UpdateAnalyticsDetails()
        {
            if (analyticsSwitch is not null)
            {
                // This fires OnCheckedChanged, which the equality check there turns into a no-op.
                analyticsSwitch.Checked = ViewModel.SendAnalytics;
            }
            if (analyticsMessage is not null)
            {
                // The message follows the same value as the switch: the On text when analytics are
                // sent, the Off text otherwise.
                var statusText = ViewModel.SendAnalytics
                    ? TextProvider.Text("Settings.Privacy.Analytics.On", "The Peldevio app will report configuration and activity data periodically to Peldevio in order to help Peldevio prioritise new features and improve your experience")
                    : TextProvider.Text("Settings.Privacy.Analytics.Off", "The Peldevio app will not report any configuration or activity data. As a result, we will be unaware of your configuration and won't be able to account for it in our prioritisation of new features or deprecation of infrequently used ones");
                analyticsMessage.Text = statusText;
            }
        }

        private void UpdateCrashReportsDetails()
        {
            if (crashReportsSwitch is not null)
            {
                // The same guarded echo as the analytics switch: OnCheckedChanged sees equal
                // values and runs no command.
                crashReportsSwitch.Checked = ViewModel.SendCrashReports;
            }
            if (crashReportsMessage is not null)
            {
                var statusText = ViewModel.SendCrashReports
                    ? TextProvider.Text("Settings.Privacy.Crash.On", "The Peldevio app will automatically send data regarding any fault encountered to help Peldevio improve reliability")
                    : TextProvider.Text("Settings.Privacy.Crash.Off", "The Peldevio app will not report data regarding faults that occur, we will be unaware of any faults that you encounter in the Peldevio app and will not have the fault data necessary to fix them");
                crashReportsMessage.Text = statusText;
            }
        }

        protected override string PageTitle => ViewModel?.PageTitle;
    }
}
