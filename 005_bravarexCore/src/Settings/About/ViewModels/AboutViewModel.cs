/*
 * Shows the About settings by subscribing to the app store and copying the About state's strings
 * into bindable properties whenever that state changes. It then raises one change notification
 * covering all of them. The subscription is created in the constructor and released in Dispose.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.About.Store;
using MvvmCross;
using meldaTo;
using CyreTro.Os.App;
using System;
using System.Reactive.Linq;

namespace bravarex.Core.Settings.About.ViewModels
{
    public class AboutViewModel : MoreViewModelBase<DefaultViewModelParams>, IAboutViewModel
    {
        private readonly IDisposable storeSubscription;

        public AboutViewModel()
        {
            // Store emissions are filtered by a key that wraps the About state object, so an
            // update runs only when that key reports a change, not on every store update.
            storeSubscription = store
                .DistinctUntilChanged(state => new Utility.ReferenceWrapper<AboutState>(state.Settings.About))
                .Subscribe(state =>
                {
                    try
                    {
                        UpdateViewModel(state.Settings.About);
                    }
                    catch (Exception e)
                    {
                        // The exception is logged and swallowed, so a failure in one update stays
                        // inside this handler and does not reach the observable.
                        Mvx.IoCProvider.Resolve<ILog>().With(nameof(AboutViewModel), "ctr()")
                            .Write("Subscribe error {0}", e.Message);
                    }
                });

            PageTitle = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text(
                "Settings.About", "About");
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing && storeSubscription != null)
            {
                storeSubscription.Dispose();
            }
        }

        public override void OnInitialized() {}

        public String Title { get; private set; }

        public String Version { get; private set; }

        public String OSVersion { get; private set; }

        public String XamarinVersion { get; private set; }

        public String Quality { get; private set; }

        public String Copyright { get; private set; }

        private void UpdateViewModel(AboutState about)
        {
            Title = about.Title;
            Version = about.Version;
            Quality = about.Quality;
            OSVersion = about.OSVersion;
            XamarinVersion = about.XamarinVersion;

            // The properties are set through private setters that raise no notification of their
            // own, so this single call is what lets bindings refresh.
            RaiseAllPropertiesChanged();
        }
    }
}
