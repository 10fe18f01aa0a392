/*
 * Mirrors the crash-report and analytics flags from the settings state and lets the user flip
 * them. The constructor's subscription copies both flags into the properties whenever Settings
 * differs from the last value under its equality. The toggle commands dispatch the negation of the
 * current property instead of setting it, so a property changes only once the store emits again.
 * CommandViewPolicy stays null until SetPrivacyPolicyWebViewInvoker supplies an invoker.
 */
using System;
using System.Reactive.Linq;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Store;
using MvvmCross;
using MvvmCross.Commands;
using meldaTo;
using CyreTro.Os.App;

namespace bravarex.Core.Settings.Privacy.ViewModels
{
    public class PrivacyViewModel : MoreViewModelBase<DefaultViewModelParams>, IPrivacyViewModel
    {
        private readonly IDisposable storeSubscription;
        private bool sendCrashReports;
        private bool sendAnalytics;

        public PrivacyViewModel()
        {
            // DistinctUntilChanged uses SettingsState's default equality, so an emission that
            // compares equal to the previous one is dropped.
            storeSubscription = store
                                 .Select(state => state.Settings)
                                 .DistinctUntilChanged()
                                 .Subscribe(settingsState =>
                                 {
                                     try
                                     {
                                         UpdateViewModel(settingsState);
                                     }
                                     catch (Exception e)
                                     {
                                         var log = Mvx.IoCProvider.Resolve<ILog>();
                                         log.With("PrivacyViewModel", "ctr()").Write($"Subscribe error {e.Message}");
                                     }
                                 });


            CommandToggleSendCrashReports =
                new MvxCommand(() =>
                {
                    // The property holds the last emitted value: if it is true, this dispatches
                    // SetSendCrashReports(false).
                    store.Dispatch(new SetSendCrashReports(!SendCrashReports));
                });

            CommandToggleSendAnalytics =
                new MvxCommand(() =>
                {
                    store.Dispatch(new SetSendAnalytics(!SendAnalytics));
                });

            PageTitle = textProvider.Text("Settings.Privacy.Settings", "Privacy Settings");
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first, and the store subscription is ended after it.
            base.Dispose(disposing);
            if (disposing && storeSubscription != null)
            {
                storeSubscription.Dispose();
            }
        }

        public override void OnInitialized()
        {
        }

        public string PrivacyPolicyText => textProvider.Text("Settings.Privacy.Policy", "Read Our Privacy Policy");
        public string PrivacyPolicyUrl => "https://www.audio-vendor.example/privacy";



        // Properties


        public bool SendCrashReports
        {
            get { return sendCrashReports; }

            // Only UpdateViewModel calls this, and SetProperty raises a change notification only
            // when the value actually differs.
            private set { SetProperty(ref sendCrashReports, value); }
        }

        public bool SendAnalytics
        {
            get { return sendAnalytics; }

            private set { SetProperty(ref sendAnalytics, value); }
        }

        public IMvxCommand CommandToggleSendCrashReports { get; }
        public IMvxCommand CommandToggleSendAnalytics { get; }

        /// <summary>
        /// Stays null until SetPrivacyPolicyWebViewInvoker is called.
        /// </summary>
        public IMvxCommand CommandViewPolicy { get; private set; }




        private void UpdateViewModel(SettingsState settingsState)
        {
            SendCrashReports = settingsState.SendCrashReports;
            SendAnalytics = settingsState.SendAnalytics;
        }

        public void SetPrivacyPolicyWebViewInvoker(IPrivacyPolicyWebViewInvoker invoker)
        {
            // Each call replaces the command and raises a notification, so bound views pick up the
            // new invoker.
            CommandViewPolicy = new MvxCommand(() => invoker.ViewPrivacyPolicy());
            RaisePropertyChanged(() => CommandViewPolicy);
        }
    }
}
