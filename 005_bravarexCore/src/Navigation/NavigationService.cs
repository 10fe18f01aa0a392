/*
 * Turns app navigation requests into Redux actions on the shared AppState store, one action per
 * public method, each carrying the handler key and route data it needs. Every such action passes
 * through one gate that drops it while the router reports a navigation in progress. External URIs
 * go to a handler built per call from services resolved through the MvvmCross IoC provider.
 * Multi-step navigation gets its own object that holds the same store.
 */
using System;
using System.Reactive;
using bravarex.Core.Navigation.Store;
using bravarex.Core.Pins;
using bravarex.Core.ViewModels;
using MvvmCross;
using meldaTo;
using Redux;

namespace bravarex.Core.Navigation
{
    public class NavigationService : INavigationService
    {
        public NavigationService(IStore<AppState> store)
        {
            this.store = store;
        }

        private readonly IStore<AppState> store;

        public void HandleExternalNavigationRequest(Uri uri)
        {
            // Services are resolved at call time, and a new handler is built for each URI.
            var handler = new ExternalNavigationRequestHandler(store, this, Mvx.IoCProvider.Resolve<IMainViewModel>(), Mvx.IoCProvider.Resolve<IPinsManager>(), Mvx.IoCProvider.Resolve<ILog>());
            handler.HandleExternalNavigationRequest(uri);
        }
        
        public bool IsNavigating => Mvx.IoCProvider.Resolve<IBravarexRouter>().IsNavigating;

        /// <summary>
        /// While a navigation is in progress, the action is logged and discarded, not queued or
        /// retried.
        /// </summary>
        private void Dispatch(IAction action)
        {
            if (IsNavigating)
            {
                Mvx.IoCProvider.Resolve<ILog>().With(nameof(NavigationService), "IssueNavigationAction")
                    .Write("Action ignored as navigation is already occuring.");
                return;
            }

            store.Dispatch(action);
        }

        internal const string kDefaultTabId = "Rooms";
        private const string kBaseRoot = "bravarex";

        public void ChangeAppTab(string tabId) => Dispatch(new ChangeAppTab(tabId));

        public void NavigateTo(string handler, string newRoute) => Dispatch(new NavigateTo(handler, newRoute));

        public void NavigateInto(string handler, string routeSegment) => Dispatch(new NavigateInto(handler, routeSegment));

        public void NavigateInto(string handler, NavigateMetadataInformation navigationInformation) => Dispatch(new NavigateMetadata(handler, navigationInformation));

        public void NavigateInto(string handler, NavigateMoreInformation navigationInformation) => Dispatch(new NavigateMore(handler, navigationInformation));

        public void NavigateBack(string handler, string vmSegment) => Dispatch(new NavigateBack(handler, vmSegment));

        public void NavigateRoot(string handler) => Dispatch(new NavigateRoot(handler));

        public void ClearOpenActions(string handler) => Dispatch(new NavigateClearOpenActions(handler));

        /// <summary>
        /// Created with the store directly, so it does not pass through the IsNavigating gate.
        /// </summary>
        public IMultiNavigation StartMultiNavigation() => new MultiNavigation(store);
    }

}
