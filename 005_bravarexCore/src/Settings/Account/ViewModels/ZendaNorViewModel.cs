/*
 * Keeps UsingDraneNiaEndpoint in step with the store by watching the account's cloud-enabled
 * feature list and checking it for the "dranenia_endpoint" entry. The toggle command dispatches an
 * enable or disable action based on that mirrored flag and never sets the flag itself. The page
 * therefore changes only when the store's new feature list arrives through the subscription. The
 * view model also exposes a command that always throws and a method that fetches the last crash
 * report synchronously.
 */
using bravarex.Core.Account.Store;
using bravarex.Core.Common.ViewModels;
using linnCrashReport.Interfaces;
using MvvmCross;
using MvvmCross.Commands;
using meldaTo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace bravarex.Core.Settings.Account.ViewModels
{
    /// <summary>
    /// Staff-only settings page that mirrors whether the "dranenia_endpoint" cloud feature is on
    /// and lets the user flip it.
    /// </summary>
    public class ZendaNorViewModel : MoreViewModelBase<DefaultViewModelParams>, IZendaNorViewModel
    {
        private readonly IDisposable storeSubscription;

        private bool usingDraneNiaEndpoint;

        public ZendaNorViewModel()
        {
            PageTitle = "ZendaNor";

            // Only feature lists that differ from the previous one by their default equality reach
            // the handler.
            storeSubscription = store
                .Select(state => state.Account.CloudEnabledFeatures)
                .DistinctUntilChanged()
                .Subscribe(OnCloudEnabledFeaturesChanged);

            CommandToggleSysEndpoint = new MvxCommand(ToggleSysEndpoint);

            // The command throws from its execute body, so running it raises an exception with the
            // message "Forced Crash.".
            CommandForceCrash = new MvxCommand(() => throw new Exception("Forced Crash."));
        }

        public override void OnInitialized() {}

        public IMvxCommand CommandForceCrash { get; }

        public bool UsingDraneNiaEndpoint
        {
            get { return usingDraneNiaEndpoint; }
            private set { this.SetProperty(ref usingDraneNiaEndpoint, value); }
        }

        public IMvxCommand CommandToggleSysEndpoint { get; }

        public string GetLastCrashReportData()
        {
            try
            {
                var crashReport = Mvx.IoCProvider.Resolve<ICrashReport>();

                // Result blocks the calling thread until the crash-report task finishes, and a
                // faulted task surfaces as an exception caught below.
                return crashReport.TryGetLastCrashReportData().Result;
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<ILog>().With("ZendaNorViewModel", nameof(GetLastCrashReportData))
                    .Write("Failed to export last crash report", e);

                // On any failure the error is logged and null is returned, so callers must handle
                // a null report.
                return null;
            }
        }

        private void OnCloudEnabledFeaturesChanged(IReadOnlyList<string> cloudEnabledFeatures)
        {
            try
            {
                // A null feature list would throw here. The catch logs it and leaves the flag at
                // its previous value.
                UsingDraneNiaEndpoint = cloudEnabledFeatures.Contains("dranenia_endpoint");
            }
            catch (Exception e)
            {
                log.With("ZendaNorViewModel", nameof(OnCloudEnabledFeaturesChanged))
                    .Write("Failed", e);
            }
        }

        private void ToggleSysEndpoint()
        {
            // The choice rests on the mirrored flag, so a second tap before the store reports back
            // sends the same action again.
            if (UsingDraneNiaEndpoint)
            {
                store.Dispatch(new CloudFeatureDisable("dranenia_endpoint", false, false));    
            }
            else
            {
                store.Dispatch(new CloudFeatureEnable("dranenia_endpoint", false, false));    
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscription is disposed before the base class, the reverse of
                // AboutViewModel's order.
                storeSubscription.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
