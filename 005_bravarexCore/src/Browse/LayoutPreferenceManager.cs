/*
 * Keeps per-id layout mode preferences in a Redux store and limits how many are kept by evicting
 * the least recently used id. The constructor builds a private access map from the ids already in
 * the store and stamps them all with the current time. It also subscribes to the store so the
 * app-wide layout preference is republished through a subject. Reads check the access map before
 * the store, so ids missing from the map read as null. Writes record the access time, dispatch an
 * action to the store, then announce the changed id.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Settings;
using meldaTo;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Browse
{
    internal class LayoutPreferenceManager : ILayoutPreferenceManager, IDisposable
    {
        /// <summary>
        /// Default cap on map entries, used by the public constructor; the internal constructor
        /// lets tests pass a smaller cap.
        /// </summary>
        private const int kMaxPreferenceMapSize = 100;

        private const ELayoutMode kDefaultLayoutMode = ELayoutMode.List;

        private readonly ILog log;
        private readonly int maxMapSize;
        private readonly IStore<AppState> store;
        private readonly IDisposable appPreferenceSubscription;

        // Maintain map of layoutPreference id's and the last UTC ticks at which they were accessed
        private readonly Dictionary<string, long> accessMap;

        /// <summary>
        /// Emits the id after every SetLayoutModeFor call, including calls that keep the same mode.
        /// </summary>
        private readonly Subject<string> observablePreferenceChanged;
        /// <summary>
        /// Seeded with Automatic, so subscribers get a value at once, before the store subscription
        /// has delivered any state.
        /// </summary>
        private readonly BehaviorSubject<EAdaptiveLayoutPreference> observableAppLayoutPreference;

        public LayoutPreferenceManager(ILog log,
                                       IStore<AppState> store) : this(log, store, kMaxPreferenceMapSize)
        {

        }

        // Exposed as internal for testing purposes only
        internal LayoutPreferenceManager(ILog log,
                                         IStore<AppState> store,
                                         int maxMapSize)
        {
            this.log = log;
            this.store = store;
            this.maxMapSize = maxMapSize;
            // A cap of zero or less would make EnsureAccessMapHasSpace keep looping until the map
            // is empty.
            Do.Assert(maxMapSize > 0);
            accessMap = PopulateAccessMap(store);

            observablePreferenceChanged = new Subject<string>();
            observableAppLayoutPreference = new BehaviorSubject<EAdaptiveLayoutPreference>(EAdaptiveLayoutPreference.Automatic);
            // This runs after both subjects exist, because UpdateAppLayoutPreference calls OnNext
            // on one of them.
            appPreferenceSubscription = store.Subscribe(UpdateAppLayoutPreference);
        }

        public IObservable<string> OnPreferenceChanged => observablePreferenceChanged;

        public IObservable<EAdaptiveLayoutPreference> AppLayoutPreference => observableAppLayoutPreference;

        public ELayoutMode? GetLayoutModeFor(string id)
        {
            // The access map decides membership, so an id present in the store but not in the map
            // returns null.
            if (!accessMap.ContainsKey(id))
            {
                return null;
            }

            var layoutPreferences = store.GetState().Browse.BrowseLayoutPreferences;
            var layoutMode = ELayoutMode.List;
            // On a mismatch the timestamp is not refreshed, so that id stays a likely eviction
            // candidate.
            if (!layoutPreferences.TryGetValue(id, out layoutMode))
            {
                // Store preferences didn't contain the id, but our internal map did. This indicates a mismatch some place,
                // log it.
                log.With(nameof(LayoutPreferenceManager), nameof(GetLayoutModeFor)).Write("Failed to find layout preference in store yet we have an entry in our access map!!");
            }
            else
            {
                // Update timestamp
                accessMap[id] = DateTime.UtcNow.Ticks;
            }

            return layoutMode;
        }

        public void SetLayoutModeFor(string id, ELayoutMode layoutMode)
        {
            if (!accessMap.ContainsKey(id))
            {
                // Room is made only for new ids; overwriting an existing id keeps the count
                // unchanged.
                EnsureAccessMapHasSpace();
            }

            accessMap[id] = DateTime.UtcNow.Ticks;
            store.Dispatch(new BrowseSetLayoutPreference(id, layoutMode));
            observablePreferenceChanged.OnNext(id);
        }

        private void UpdateAppLayoutPreference(AppState state)
        {
            try
            {
                // Republished on every store notification, even when this setting has not changed.
                observableAppLayoutPreference.OnNext(state.Settings.UpnpLayoutPreference);
            }
            catch (Exception e)
            {
                log.With(nameof(LayoutPreferenceManager), nameof(UpdateAppLayoutPreference)).Write("Store subscription failed.", e);
            }
        }

        private void EnsureAccessMapHasSpace()
        {
            // Our preference map needs at least one free space
            while (accessMap.Count > maxMapSize - 1)
            {
                // Find our candidate. Our map isn't sorted, this doesn't matter due to the relatively small size and the infrequent
                // number of area's we need to prune
                var candidateKey = string.Empty;
                var candidateAccess = long.MaxValue;
                foreach (var item in accessMap)
                {
                    // The strict less-than keeps the first entry met among equal timestamps.
                    // Entries loaded at startup all share one timestamp, so enumeration order
                    // decides which of them goes first.
                    if (item.Value < candidateAccess)
                    {
                        candidateKey = item.Key;
                        candidateAccess = item.Value;
                    }
                }

                Do.Assert(!string.IsNullOrEmpty(candidateKey));
                accessMap.Remove(candidateKey);
                // Eviction also removes the preference from the store, keeping the store and the
                // map in step.
                store.Dispatch(new BrowseRemoveLayoutPreference(candidateKey));
            }
        }

        private static Dictionary<string, long> PopulateAccessMap(IStore<AppState> store)
        {
            var nowTicks = DateTime.UtcNow.Ticks;
            var store_map = store.GetState().Browse.BrowseLayoutPreferences;

            var newAccessMap = new Dictionary<string, long>();
            foreach (var key in store_map.Keys)
            {
                // Every existing entry gets the same time, so none counts as more recently used
                // than another until it is accessed.
                newAccessMap.Add(key, nowTicks);
            }
            return newAccessMap;
        }

        // IDispoable pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The store subscription is released before the subjects, so no store callback can
                // call OnNext on a disposed subject.
                appPreferenceSubscription?.Dispose();
                observablePreferenceChanged.Dispose();
                observableAppLayoutPreference.Dispose();
            }
        }
    }
}
