/*
 * Runs an in-app account login page. The view loads LoginUrl and passes each redirect it sees to
 * CommandRedirected. That command pulls out an access code, trades it for tokens through
 * IAccountManager, dispatches LinnAccountLogin and runs CommandSuccess. If the exchange fails,
 * HasError is set, which enables CommandRetry to reload the page. The parameterless constructor
 * supplies the navigation that follows success, while the other constructor lets the caller inject
 * its own success command.
 */
using System;
using System.Web;
using bravarex.Core.Browse.Store;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings;
using bravarex.Core.Settings.Privacy.ViewModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.Authentication;
using Redux;
using bravarex.Core.Account.Store;
using MvvmCross;
using linnCrashReport.Interfaces;
using meldaTo;

namespace bravarex.Core.Account.ViewModels
{
    public class AuthViewModel : MoreViewModelBase<AuthViewModelParams>, IAuthViewModel
    {
        private IDisposable onboardingSubscription;
        private bool hasRedirected;
        private bool hasError;

        public AuthViewModel()
        {
            // Parameters are read when the command runs, not at construction. With no ReturnRoute,
            // a page opened from the main view goes to the "More" root. With a ReturnRoute, that
            // route is opened inside the "More" tab. Otherwise the page navigates back.
            CommandSuccess = new MvxCommand(() =>
                {
                    if (Parameters.ConfigurePlaylistsOnSuccess)
                    {
                        Mvx.IoCProvider.Resolve<IStore<AppState>>().Dispatch(new ConfiguredMediaEndpointAdd(global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId));
                    }
                    if (Parameters.IsPresentedFromMainView && Parameters.ReturnRoute == null)
                    {
                        NavigationService.StartMultiNavigation()
                            .NavigateRoot("More")
                            .Complete();
                    }
                    else if (Parameters.ReturnRoute != null)
                    {
                        // ReturnRoute arrives URI-escaped, so for example "a%2Fb" becomes "a/b"
                        // before navigation.
                        var unencodedRoute = Uri.UnescapeDataString(Parameters.ReturnRoute);
                        NavigationService.StartMultiNavigation()
                            .ClearOpenActions(SourceHandler)
                            .ChangeAppTab("More")
                            .NavigateInto(Parameters.ReturnRouteHandler ?? SourceHandler, unencodedRoute)
                            .Complete();
                    }
                    else
                    {
                        CommandNavigateBack.Execute();   
                    }
                });

            Init();

            PageTitle = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("LinnAccount.Login", "Linn Account Login");

        }

        public bool IsPresentedFromMainView => Parameters.IsPresentedFromMainView;
        public string MessageHeader => Parameters.MessageHeader;
        public string MessageBody => Parameters.MessageBody;

        /// <summary>
        /// Unlike the parameterless constructor, this one leaves PageTitle unset.
        /// </summary>
        public AuthViewModel(IMvxCommand commandSuccess)
        {
            CommandSuccess = commandSuccess;

            Init();
        }

        public string LoginUrl => Parameters.AuthUrl;

        public string PrivacyPolicyUrl => "https://www.vendor.example/privacy";

        public IMvxCommand CommandRetry { get; private set; }
        public IMvxCommand CommandCloseActions { get; private set; }
        public MvxCommand<Uri> CommandRedirected { get; private set; }
        public IMvxCommand CommandViewPrivacyPolicy { get; private set; }

        public IMvxCommand CommandSuccess { get; }

        public bool HasError
        {
            get => hasError;
            private set
            {
                SetProperty(ref hasError, value);
                // CommandRetry must already exist when HasError is set, which Init ensures.
                // Raising CanExecuteChanged makes the retry predicate be checked again.
                this.CommandRetry.RaiseCanExecuteChanged();
            }
        }

        public override void OnInitialized() {}

        private void Init()
        {
            CommandRedirected = new MvxCommand<Uri>((uri) =>
            {
                // The redirect is parsed against Parameters.CrsfToken and RedirectUrl; a redirect
                // that yields no code is ignored.
                var linnAccountCode = AuthenticationEndpointHelper.ParseAuthRedirectForAccessCode(uri, Parameters.CrsfToken, Parameters.RedirectUrl, true);
                if (!string.IsNullOrEmpty(linnAccountCode))
                {
                    // hasRedirected becomes true only after a successful exchange, so redirects
                    // that arrive after that are ignored.
                    if (!hasRedirected)
                    {
                        var accountManager = Mvx.IoCProvider.Resolve<IAccountManager>();
                        accountManager.GetRefreshToken(linnAccountCode).ContinueWith((t) =>
                        {
                            if (!t.IsFaulted)
                            {
                                var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();

                                store.Dispatch(new LinnAccountLogin(t.Result.AccessToken, t.Result.RefreshToken));

                                CommandSuccess.Execute();

                                hasRedirected = true;

                            }
                            else
                            {
                                Mvx.IoCProvider.Resolve<ICrashReport>().ReportException(t.Exception);

                                Mvx.IoCProvider.Resolve<ILog>().With(nameof(AuthViewModel), nameof(AccountManager.GetRefreshToken)).Write($"Failure: {t.Exception.GetBaseException()}");

                                // Setting HasError makes the retry command's predicate true.
                                HasError = true;
                            }
                        });
                    }
                }
            });

            CommandRetry = new MvxCommand(() =>
            {
                // Raising a change on LoginUrl lets a bound view load the login page again.
                // Clearing HasError then disables retry until the next failure.
                RaisePropertyChanged(() => LoginUrl);
                HasError = false;
            }, () => HasError);

            CommandCloseActions = new MvxCommand(() =>
            {
                NavigationService.ClearOpenActions(SourceHandler);
            });
        }

        /// <summary>
        /// CommandViewPrivacyPolicy stays null until this method is called.
        /// </summary>
        public void SetPrivacyPolicyWebViewInvoker(IPrivacyPolicyWebViewInvoker invoker)
        {
            CommandViewPrivacyPolicy = new MvxCommand(() => invoker.ViewPrivacyPolicy());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                onboardingSubscription?.Dispose();
                onboardingSubscription = null;
            }

            base.Dispose(disposing);
        }
    }
}
