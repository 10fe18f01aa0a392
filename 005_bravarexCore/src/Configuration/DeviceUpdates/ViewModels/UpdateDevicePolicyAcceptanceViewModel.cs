/*
 * Holds the privacy step shown before devices are updated. The parameters turn the route's device
 * list into a list of strings, and the view model starts its two toggles from the stored settings.
 * On agreement it writes the toggles back to the store and then asks for those devices to be
 * updated. Closing instead discards the toggles and clears the source section's open action pages.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Store;
using Core.Common.Configuration.DeviceUpdates.Store;
using MvvmCross.Commands;

namespace bravarex.Core.Configuration.DeviceUpdates.ViewModels
{
    public class UpdateDevicePolicyAcceptanceViewModelParams : BravarexViewModelParams
    {
        /// <summary>
        /// The devices come as one comma-separated list of MAC addresses.
        /// </summary>
        public UpdateDevicePolicyAcceptanceViewModelParams(string sourceHandler, string routeSegment, string devicesToUpdate)
            : base(sourceHandler, routeSegment)
        {
            // Empty entries are dropped, so "a,,b," gives two devices and an empty string gives
            // none; entries are not trimmed.
            DevicesToUpdate = devicesToUpdate.Split(',', StringSplitOptions.RemoveEmptyEntries);
        }

        public IReadOnlyList<string> DevicesToUpdate { get; }
    }

    /// <summary>
    /// Asks for agreement to the privacy policy, with the analytics and crash report choices,
    /// before the chosen devices are updated.
    /// </summary>
    public class UpdateDevicePolicyAcceptanceViewModel : BravarexViewModelBase<UpdateDevicePolicyAcceptanceViewModelParams>, IUpdateDevicePolicyAcceptanceViewModel
    {
        private bool analyticsEnabled;
        private bool crashReportingEnabled;

        public UpdateDevicePolicyAcceptanceViewModel()
        {
            // The toggles are read once here, so the page shows the stored choices, and edits stay
            // local until CommandAgreeAndContinue stores them.
            var settings = store.GetState().Settings;
            analyticsEnabled = settings.SendAnalytics;
            crashReportingEnabled = settings.SendCrashReports;

            // The choices are stored, then the updates start and the screen closes.
            CommandAgreeAndContinue = new MvxCommand(() =>
            {
                // Parameters is read when the command runs, not when it is built, so Prepare must
                // have been called by then; the two settings are dispatched before the update
                // action.
                store.Dispatch(new SetSendAnalytics(AnalyticsEnabled));
                store.Dispatch(new SetSendCrashReports(CrashReportingEnabled));
                store.Dispatch(new UpdatableDevicePerformUpdate(Parameters.DevicesToUpdate));
                NavigationService.NavigateBack(SourceHandler, RouteSegment);
            });
            CommandCloseOpenActions = new MvxCommand(() => NavigationService.StartMultiNavigation().ClearOpenActions(SourceHandler).Complete());
        }

        public string PrivacyPolicyUrl => "https://www.audio-vendor.example/privacy";

        public bool AnalyticsEnabled
        {
            get => analyticsEnabled;
            set => SetProperty(ref analyticsEnabled, value);
        }

        public bool CrashReportingEnabled
        {
            get => crashReportingEnabled;
            set => SetProperty(ref crashReportingEnabled, value);
        }

        public IMvxCommand CommandAgreeAndContinue { get; }

        public IMvxCommand CommandCloseOpenActions { get; }

        public override void OnInitialized()
        {
            PageTitle = textProvider.Text("DeviceUpdates.Privacy.Title", "Privacy");
        }
    }
}
