/*
 * Builds the view model for each onboarding route segment. GetViewModelForRouteNavigation reads
 * the segment's path and its source query value, and flags the presentation bundle as onboarding.
 * For the welcome path it also marks the bundle as the root segment. It then creates a step from
 * the factory table, builds the login step with fresh auth parameters, or returns the base
 * handler's result for any other path. Both onboarding branches wrap the step in
 * OnboardingViewModelBase and call Prepare before returning it.
 */
using bravarex.Core.Common;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Onboarding.ViewModel;
using bravarex.Core.Presentation;
using MvvmCross;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using bravarex.Core.Account;
using bravarex.Core.Account.ViewModels;

namespace bravarex.Core.Onboarding
{
    internal class OnboardingNavigationHandler : NavigationHandlerBase
    {
        private const string kSourceId = "source";
        private const string kLoginFromPlaylists = "loginFromPlaylists";

        /// <summary>
        /// Step factories keyed by route segment. Each factory receives the source query value,
        /// which the finished step ignores. The login segment is not in this table because it needs
        /// its own parameters, built further down.
        /// </summary>
        private readonly IDictionary<string, Func<string, IOnboardingStepViewModel<DefaultViewModelParams>>> viewModels;

        public OnboardingNavigationHandler(
        ) : base(OnboardingRouter.kBaseSegment, OnboardingRouter.kBaseSegment)
        {
            this.viewModels = new Dictionary<string, Func<string, IOnboardingStepViewModel<DefaultViewModelParams>>>
            {
                {
                    OnboardingRoutes.kStepWelcome,
                    (source) => new OnboardingWelcomeViewModel(source)
                },
                {
                    OnboardingRoutes.kAppPrivacyOptionsRoute,
                    (source) => new OnboardingPrivacyOptionsViewModel(source)
                },
                {
                    OnboardingRoutes.kAssociateProductsRoute,
                    (source) => new OnboardingAssociateProductsViewModel(source)
                },
                {
                    OnboardingRoutes.kFinishedRoute,
                    (_) => new OnboardingFinishedViewModel()
                }
            };
        }

        public override IMvxViewModel? GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            var path = segmentDescription.Path;
            var query = segmentDescription.Query;
            // The source value is read before any path check, so it is looked up for every
            // segment, including those passed on to the base handler.
            var source = query[kSourceId];

            if (path == OnboardingRoutes.kStepWelcome)
            {
                bundleBuilder.SetIsRootSegment();
            }
            
            // Runs for every path, even ones the base handler ends up resolving.
            bundleBuilder.SetOnboarding(source);

            if (this.viewModels.TryGetValue(path, out var viewModelFactory))
            {
                // The parameters carry HandlerKey and the full segment string, and Prepare applies
                // them after the wrapper is built.
                var vmParams =
                    new OnboardingViewModelParams<DefaultViewModelParams>(
                        new DefaultViewModelParams(HandlerKey, fullRouteSegment));
                
                var vm = new OnboardingViewModelBase<DefaultViewModelParams>(viewModelFactory.Invoke(source));

                vm.Prepare(vmParams);
                
                return vm;
            }

            if (path == OnboardingRoutes.kPeldevioAccountLoginRoute)
            {
                // A new token is made for each navigation. The "N" format gives 32 hex digits with
                // no hyphens, and the same value goes into both the auth URL and the parameters.
                var crsfToken = Guid.NewGuid().ToString("N");

                // A missing loginFromPlaylists key counts as "false". A present value is parsed
                // case-insensitively, so "True" gives true, while "yes" fails to parse and throws
                // below.
                var success = bool.TryParse(query.TryGetValue(kLoginFromPlaylists, out var loginFromPlaylists) ? loginFromPlaylists : "false",  out var fromPlaylists);
                if (!success)
                {
                    throw new Exception("Unable to parse bool from value associated with 'loginFromPlaylists' key");
                }

                var localisedText = Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();

                var messageHeader = string.Empty;
                var messageBody = string.Empty;

                // The playlists prompt sets only the body and leaves the header empty; otherwise
                // both header and body describe account features.
                if (fromPlaylists)
                {
                    messageBody = localisedText.Text("Settings.Account.PlaylistsMessage", "Sign in to your Peldevio account for access to your cloud stored playlists");
                }
                else
                {
                    messageHeader = localisedText.Text("Settings.Account.IncentivesMessage.Header", "A Peldevio account provides access to the following features:");
                    messageBody = localisedText.Text("Settings.Account.IncentivesMessage.Body", "• Space Optimisation v2 \n• Cloud stored playlists \n• Advanced system configuration \n• Exakt system setup");
                }

                var vmParams =
                    new OnboardingViewModelParams<AuthViewModelParams>(new AuthViewModelParams(HandlerKey, fullRouteSegment)
                    {
                        AuthUrl = AccountManager.CreateAuthUrl(crsfToken),
                        RedirectUrl = "https://www.vendor.example/signin-oidc",
                        CrsfToken = crsfToken,
                        ReturnRoute = null,
                        ReturnRouteHandler = null,
                        MessageHeader = messageHeader,
                        MessageBody = messageBody,
                    })
                    {
                        SourceId = query[kSourceId],
                    };

                var vm = new OnboardingViewModelBase<AuthViewModelParams>(new OnboardingLoginViewModel(query[kSourceId], fromPlaylists));

                vm.Prepare(vmParams);
                
                return vm;
            }

            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }
    }
}
