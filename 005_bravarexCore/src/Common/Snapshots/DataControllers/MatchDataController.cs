/*
 * Drives a search-backed data controller: a store subscription watches the search tag and text,
 * formats the text through FormatSearchText (adding a trailing wildcard for library endpoints) and
 * saves it as CurrentSearchText. The saved text seeds each SessionMatchController built by
 * CreateSessionController. The live controller receives the new query only when the active search
 * tab matches the associated one, and a true result from UpdateSearch marks the controller as
 * loading. The subscription is made before endpoint watching starts and is disposed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using bravarex.Core.Browse;
using bravarex.Core.Browse.Store;
using bravarex.Core.Common.Snapshots.Sessions;
using meldaTo;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Common.Snapshots.DataControllers
{
    internal class MatchDataController : DataController
    {
        private readonly ITag         tag;
        private readonly IDisposable  searchWatcher;

        private SessionMatchController currentSessionController;

        public MatchDataController(
            string                       id,
            string                       endpointId,
            ILog                         log,
            DataControllerFactory        parent,
            IEndpointAvailabilityManager endpointAvailablityManager,
            IStore<AppState>             store,
            ITag                         associatedSearchTab,
            ITag                         tag,
            string[]                     locale,
            Action<Exception>            onErrorHandler,
            IWatchableThread             thread)
            : base(id, endpointId, log, parent, endpointAvailablityManager, locale, onErrorHandler, thread)
        {
            this.tag                     = tag;
            this.AssociatedSearchTab     = associatedSearchTab;

            // DistinctUntilChanged compares the anonymous key by value, so only a change in
            // SearchTag or SearchText triggers an update; changes to the endpoint cache alone do
            // not.
            this.searchWatcher = store
                .DistinctUntilChanged(
                    state => new
                    {
                        state.Search.SearchTag,
                        state.Search.SearchText
                    })
                .Subscribe(state =>
                {
                    this.UpdateSearchState(
                        state.Search.SearchTag,
                        state.Search.SearchText,
                        state.Browse.MediaEndpointCache);
                });

            StartWatchingForEndpointChanges();
        }

        protected override ISessionController CreateSessionController(IProxyMediaEndpoint endpoint)
        {
            // Kept so later search changes can be pushed into this session, while
            // CurrentSearchText gives a new session the last formatted query.
            currentSessionController = new SessionMatchController(
                tag,
                this,
                endpoint,
                Locale,
                HandleError,
                Thread,
                CurrentSearchText);

            return currentSessionController;
        }

        private ITag   AssociatedSearchTab { get; }
        private string CurrentSearchText   { get; set; }

        private void UpdateSearchState(
            ITag                                currentSearchTab,
            string                              newSearchText,
            IDictionary<string, MediaEndpointState> endpointCache)
        {
            // If the endpoint is not cached, state stays null and FormatSearchText returns the
            // text without a wildcard.
            endpointCache.TryGetValue(this.MediaEndpointId, out var state);

            var formattedSearchText = FormatSearchText(newSearchText, state);
            // Saved before the tab checks, so a session created later still starts with the latest
            // query even when this update was not meant for this tab.
            CurrentSearchText = formattedSearchText;

            try
            {
                if (currentSearchTab == null)
                    return;

                if (this.AssociatedSearchTab.Id != currentSearchTab.Id)
                    return;

                // SetLoading runs only when the session accepted the query; with no session yet,
                // UpdateSearch yields false.
                if (UpdateSearch(formattedSearchText))
                {
                    SetLoading();
                }                        
            }
            catch (Exception ex)
            {
                this.Log
                    .With(nameof(MatchDataController), nameof(this.UpdateSearchState))
                    .Write("Failed to update search session", ex);
            }
        }

        protected virtual bool UpdateSearch(string query)
        {
            return currentSessionController?.UpdateSearch(query) ?? false;
        }

        internal static string FormatSearchText(string newSearchText, MediaEndpointState state)
        {
            // Add Wildcard if Library Root
            var type    = state?.Type      ?? EMediaEndpointType.Unknown;
            var subType = state?.SubType   ?? EMediaEndpointSubType.Unknown;

            var isLibrary =
                   type    == EMediaEndpointType.Unknown
                && subType == EMediaEndpointSubType.Library;

            if (!isLibrary)
                return newSearchText;

            // Example: "rock" with Type Unknown and SubType Library gives "rock*", and a null text
            // gives "*".
            return newSearchText + "*";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ends the store subscription so no further search updates reach this controller.
                this.searchWatcher.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
