/*
 * Presents the update policy screen. There the user sets analytics and crash-report consent, opens
 * the privacy policy, expands a details panel and agrees to continue. Switch changes flow into the
 * view model through OnCheckedChanged, and view-model changes flow back into the switches through
 * the registered property handlers. A single OnClick dispatches by view id, and the class also
 * supplies a dialog title and a close action for use as dialog content.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using bravarex.Core.Configuration.DeviceUpdates.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using MvvmCross.Commands;
using System;
using Java.Lang;

namespace bravarex.House
{
    internal class UpdateSystemsPolicyAgreementView : BaseFragment<IUpdateDevicePolicyAcceptanceViewModel>, View.IOnClickListener, CompoundButton.IOnCheckedChangeListener, IDialogDisplayedContent
    {
        private Switch analyticsSwitch;
        private Switch crashReportsSwitch;
        private Button updateButton;
        private ImageView viewMoreIcon;

        public override View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.house_update_policy_acceptance_view, container, false);

            this.analyticsSwitch = view.FindViewById<Switch>(Resource.Id.policy_analytics_switch);
            this.crashReportsSwitch = view.FindViewById<Switch>(Resource.Id.policy_crash_switch);
            this.updateButton = view.FindViewById<Button>(Resource.Id.policy_update_button);
            this.viewMoreIcon = view.FindViewById<ImageView>(Resource.Id.policy_expanded_icon);

            // The fragment is the shared listener for both switches and every clickable view, so
            // OnClick and OnCheckedChanged tell their sources apart by view id.
            this.analyticsSwitch.SetOnCheckedChangeListener(this);
            this.crashReportsSwitch.SetOnCheckedChangeListener(this);

            this.updateButton.SetOnClickListener(this);

            // Tapping a switch's text toggles that switch, and the change then reaches the view
            // model through OnCheckedChanged.
            view.FindViewById<TextView>(Resource.Id.policy_analytics_text).SetOnClickListener(this);
            view.FindViewById<TextView>(Resource.Id.policy_crash_text).SetOnClickListener(this);

            view.FindViewById(Resource.Id.policy_privacy_policy).SetOnClickListener(this);
            view.FindViewById(Resource.Id.policy_collapse_button).SetOnClickListener(this);

            return view;
        }

        protected override void RegisterPropertyChangeHandlers(global::System.Collections.Generic.IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add($"{nameof(IUpdateDevicePolicyAcceptanceViewModel.AnalyticsEnabled)}", UpdateAnalyticsEnabled);
            propertyChangeHandlers.Add($"{nameof(IUpdateDevicePolicyAcceptanceViewModel.CrashReportingEnabled)}", UpdateCrashReportsEnabled);
        }

        public void OnClick(View view)
        {
            if(view.Id == Resource.Id.policy_analytics_text)
            {
                this.analyticsSwitch?.Toggle();
            }
            else if(view.Id == Resource.Id.policy_crash_text)
            {
                this.crashReportsSwitch?.Toggle();
            }
            else if(view.Id == Resource.Id.policy_collapse_button)
            {
                this.ToggleViewMore();
            }
            else if(view.Id == Resource.Id.policy_privacy_policy)
            {
                if(this.ViewModel != null)
                {
                    // The privacy-policy URL is opened with a view intent in a new task. Without a
                    // view model nothing happens.
                    this.Context.LaunchIntentWithUri(this.ViewModel.PrivacyPolicyUrl);
                }
            }
            else if(view.Id == Resource.Id.policy_update_button)
            {
                // Agreeing runs CommandAgreeAndContinue only if the command exists and can
                // execute.
                this.ViewModel?.CommandAgreeAndContinue?.ExecuteIfAble();
            }
        }

        public void OnCheckedChanged(CompoundButton? buttonView, bool isChecked)
        {
            if(buttonView!.Id == Resource.Id.policy_analytics_switch)
            {
                // Writing only on a real change prevents a loop. Setting Checked from
                // UpdateAnalyticsEnabled fires this listener again, and the now-matching value
                // leaves the view model untouched.
                if (ViewModel.AnalyticsEnabled != isChecked)
                {
                   ViewModel.AnalyticsEnabled = isChecked;
                }
            }
            else if(buttonView.Id == Resource.Id.policy_crash_switch)
            {
                if (ViewModel.CrashReportingEnabled != isChecked)
                {
                    ViewModel.CrashReportingEnabled = isChecked;
                }
            }
        }

        // IDialogDisplayedContent
        public string DialogTitle
        {
            get
            {
                // Uses the same update_systems title string as the update list screen.
                return this.Context.Resources.GetString(Resource.String.update_systems);
            }
        }

        public Action OnClose
        {
            get
            {
                // A new close action is built on each get and reads ViewModel only when invoked,
                // so a null view model or command makes it do nothing.
                return () => this.ViewModel?.CommandCloseOpenActions?.ExecuteIfAble();
            }
        }

        private void UpdateAnalyticsEnabled()
        {
            if(this.analyticsSwitch != null)
            {
                this.analyticsSwitch.Checked = ViewModel.AnalyticsEnabled;
            }
        }

        private void UpdateCrashReportsEnabled()
        {
            if(this.crashReportsSwitch != null)
            {
                this.crashReportsSwitch.Checked = ViewModel.CrashReportingEnabled;
            }
        }

        private void ToggleViewMore()
        {
            var icon = this.viewMoreIcon;
            if(icon == null)
            {
                return;
            }

            var expandedBox = this.View.FindViewById(Resource.Id.policy_expanded_panel);
            if(expandedBox == null)
            {
                return;
            }

            // Any visibility other than Visible counts as collapsed, so a panel that starts hidden
            // expands on the first tap.
            bool wasExpanded = expandedBox.Visibility == ViewStates.Visible;
            // Collapsing uses Invisible rather than Gone, so the panel keeps its layout space
            // while hidden.
            ViewStates expandedState = wasExpanded ? ViewStates.Invisible : ViewStates.Visible;
            expandedBox.Visibility = expandedState;

            // The arrow points down while the panel is open and right while it is closed.
            var iconResource = wasExpanded ? Resource.Drawable.ic_keyboard_arrow_right : Resource.Drawable.ic_keyboard_arrow_down;
            this.viewMoreIcon.SetImageResource(iconResource);
        }
    }
}
