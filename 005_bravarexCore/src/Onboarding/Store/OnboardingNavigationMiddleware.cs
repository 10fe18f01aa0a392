/*
 * Redux middleware that turns onboarding actions into navigation inside the "Onboarding" root. On
 * startup or app update, it opens the welcome route if onboarding has neither finished nor begun.
 * An OnboardingMoveToNextStep action is consumed here, and the current route's path picks the next
 * route in the order welcome, privacy-options, login, then associate-products or finished. Each
 * move navigates first and then dispatches SetOnboardingStep so that the reducer records the step.
 * Closing navigates to the root and dispatches SetOnboardingFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using bravarex.Core.Browse.Store;
using bravarex.Core.Navigation;

using MvvmCross;

using Redux;

namespace bravarex.Core.Onboarding.Store
{
    internal class OnboardingNavigationMiddleware
    {
        /// <summary>
        /// Every state read and dispatch goes through this factory, not through the store passed to
        /// Dispatch.
        /// </summary>
        private readonly Func<IStore<AppState>> storeFn;
        /// <summary>
        /// Resolution is deferred until the first navigation. A service passed to the constructor
        /// takes precedence over the IoC container.
        /// </summary>
        private readonly Lazy<INavigationService> navigationService;

        /// <summary>
        /// Maps route segments to the step names kept in state. A route missing from the map, such
        /// as privacy-options, leaves the recorded step unchanged.
        /// </summary>
        private readonly Dictionary<string, string> routeToStepMap;

        internal OnboardingNavigationMiddleware(Func<IStore<AppState>> storeFn, INavigationService navigationService = null)
        {
            this.navigationService = new Lazy<INavigationService>(() => navigationService ?? Mvx.IoCProvider.Resolve<INavigationService>());

            routeToStepMap = new Dictionary<string, string>()
            {
                {"welcome", "welcome"},
                {"login", "linn-account-login"},
                {"associate-products", "associate-products"},
                {"finished", "finished"}
            };
            this.storeFn = storeFn;
        }
        public Func<Dispatcher, Dispatcher> Dispatch(IStore<AppState> store)
        {
            return (next) => new Dispatcher((action) =>
            {
            switch (action)
            {
                // Startup runs before the reducer sees the action, so it reads the state persisted
                // from earlier. The action then reaches next through the return below.
                case global::Core.Common.Redux.PrepareForStartup _:
                    PrepareForStartup();
                    break;
                // next runs first so that the reducer has already reset unfinished onboarding to
                // an empty step. PrepareForStartup then restarts at welcome.
                case AppUpdated _:
                    next(action);
                    PrepareForStartup();
                    return action;

                // The action is consumed here, so later middleware and the reducer never see it.
                case OnboardingMoveToNextStep onboardingAction:
                    MoveToNextStep(onboardingAction);
                    return action;
            }
                return next(action);
            });
        }

        private void PrepareForStartup()
        {
            // Also reached after an app update has reset unfinished onboarding, because the reset
            // clears CurrentStep.
            var onboarding = storeFn().GetState().Onboarding;
            if (!onboarding.HasFinished && string.IsNullOrEmpty(onboarding.CurrentStep))
            {
                // Not yet begun onboarding process, let's start it.
                var parameters = new Dictionary<string, string>
                {
                    { "source", "appstart" }
                };
                MoveToNextRoute("welcome", parameters);
            }
        }

        private void MoveToNextStep(OnboardingMoveToNextStep action)
        {
            var currentStep = RouteHelpers.DescribeRoute(action.CurrentStepRoute);
            // Paths not listed here do nothing.
            switch (currentStep.Path)
            {
                case "welcome": MoveFromWelcome(action); break;
                case "privacy-options": MoveFromAppPrivacyOptions(action); break;
                case "login": MoveFromLinnAccountLogin(action); break;
                case "associate-products": MoveFromProductAssociation(action); break;
                case "finished": CloseOnboarding(action); break;
            }
        }

        private void MoveFromWelcome(OnboardingMoveToNextStep action)
        {
            MoveToNextRoute("privacy-options", action.NextRouteParams);
        }

        private void MoveFromAppPrivacyOptions(OnboardingMoveToNextStep action)
        {
            MoveToNextRoute("login", action.NextRouteParams);
        }

        private void MoveFromLinnAccountLogin(OnboardingMoveToNextStep action)
        {
            CyreTro.Os.App.Do.Assert(action.NextRouteParams != null, $"Attempted to navigate from member account without providing any route params");
            CyreTro.Os.App.Do.Assert(action.NextRouteParams.ContainsKey("skipped"), $"Attempting to navigate from member account without providing a 'skipped' hint.");
            // bool.Parse reads the "True" and "False" strings that the login view model produces
            // with bool.ToString. It throws if the value is anything else.
            var skippedLogin = bool.Parse(action.NextRouteParams["skipped"]);
            var loggingInFromPlaylists = bool.Parse(action.NextRouteParams["loginFromPlaylists"]);

            // Three outcomes are possible. From playlists, the playlists media endpoint is added
            // and the flow goes to finished. A real login goes to associate-products. A skipped
            // login goes to finished.
            var next = "finished";
            if (loggingInFromPlaylists)
            {
                // Add the playlists source after login if presented from playlists request
                var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
                store.Dispatch(new ConfiguredMediaEndpointAdd(global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId));
            } 
            else if (!skippedLogin)
            {
                // Product association only presented if the user logged in outside the playlists flow
                next = "associate-products";
            }

            // Only the skipped hint is dropped, so source and loginFromPlaylists carry over into
            // the next route's query.
            var routeParams = action.NextRouteParams
                .Where(x => x.Key != "skipped")
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            MoveToNextRoute(next, routeParams);
        }

        private void MoveFromProductAssociation(OnboardingMoveToNextStep action)
        {
            MoveToNextRoute("finished", action.NextRouteParams);
        }

        private void CloseOnboarding(OnboardingMoveToNextStep action)
        {
            // Navigation back to the onboarding root happens before the finished flag is set in
            // state.
            navigationService.Value.NavigateRoot("Onboarding");
            storeFn().Dispatch(new SetOnboardingFinished());
        }

        private void MoveToNextRoute(string newRouteSegment, IReadOnlyDictionary<string, string> queryParams)
        {
            string queryString = GenerateQueryString(queryParams);
            // For example, "welcome" with {source: appstart} gives "welcome?source=appstart".
            // Without parameters, the bare segment is used.
            var routeHint = string.IsNullOrEmpty(queryString) ? newRouteSegment : $"{newRouteSegment}?{queryString}";
            navigationService.Value.NavigateInto("Onboarding", routeHint);

            // The step is recorded only after navigation has been requested.
            UpdateOnboardingRoute(newRouteSegment);
        }

        private void UpdateOnboardingRoute(string nextRoute)
        {
            if (routeToStepMap.ContainsKey(nextRoute))
            {
                storeFn().Dispatch(new SetOnboardingStep(routeToStepMap[nextRoute]));
            }
        }

        private string GenerateQueryString(IReadOnlyDictionary<string, string> queryParams)
        {
            if (queryParams == null || queryParams.Count == 0)
            {
                return string.Empty;
            }
            // Pairs are joined in the dictionary's enumeration order. For example, {source: x,
            // loginFromPlaylists: False} gives "source=x&loginFromPlaylists=False".
            return string.Join("&", queryParams.Select(x => x.Key + "=" + x.Value));
        }
    }
}
