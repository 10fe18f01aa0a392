/*
 * Mirrors one room's external sources into the store and keeps a local id-to-source map that Play
 * uses. Each change of the Enabled flag tears down both list watchers and re-creates them. The
 * invisible-source watcher is always re-created, while the visible-source watcher exists only
 * while enabled. When disabled, the local map and both the configured and unconfigured lists in
 * the store are cleared. Each visible-list change splits the sources into configured and
 * unconfigured, rebuilds the map and dispatches an add or a clear for each half.
 */
using System;
using System.Collections.Generic;
using Redux;
using System.Linq;

using CyreTro.Os.App;

using bravarex.Core.SelectedRoom.Models;
using bravarex.Core.SelectedRoom.Store;
using Core.Common.Support.Store;

namespace bravarex.Core.House.Watchers
{
    class RoomExternalSourceWatcher : AsyncDispatchWatcher
    {
        readonly string roomId;

        readonly IDisposable enabledWatcher;
        readonly IStandardRoomWatcherExternal externalWatcher;
        IDisposable sourceWatcher;
        IDisposable invisibleSourceWatcher;

        /// <summary>
        /// This map is replaced wholesale on each list change and emptied on disable or Dispose.
        /// </summary>
        Dictionary<string, Source> sources = new Dictionary<string, Source>();

        public RoomExternalSourceWatcher(string roomId, IStandardRoomWatcherExternal externalWatcher, IStore<AppState> store) : base(store)
        {
            this.roomId = roomId;
            this.externalWatcher = externalWatcher;

            enabledWatcher = this.externalWatcher.Enabled.CreateWatcher(enabled =>
            {
                sourceWatcher?.Dispose();
                sourceWatcher = null;

                invisibleSourceWatcher?.Dispose();
                invisibleSourceWatcher = null;

                // This runs after the old watchers are gone and before the new ones attach, so the
                // queue is reset once per Enabled change.
                ClearQueuedActions();
                
                invisibleSourceWatcher = this.externalWatcher.InvisibleExternalSources.CreateWatcher(OnInvisibleSourceListChanged);
                if(enabled)
                    sourceWatcher = this.externalWatcher.ConfiguredFollowedByUnconfigured.CreateWatcher(OnSourceListChanged);
                else
                {
                    sources.Clear();
                    Dispatch(new SelectedRoomClearConfigured(this.roomId));
                    Dispatch(new SelectedRoomClearUnconfigured(this.roomId));
                }
                    
            });
        }

        /// <summary>
        /// An id that is not in the map, for example any id after a disable has cleared it, makes
        /// the indexer throw KeyNotFoundException.
        /// </summary>
        public void Play(string id)
        {
            sources[id].Play();
        }

        /// <summary>
        /// The id joins device Udn, index, name and type with '/'. For example, index 2 named Tuner
        /// gives "&lt;udn&gt;/2/Tuner/&lt;type&gt;", so two sources that share a name on one device
        /// stay distinct by index.
        /// </summary>
        string CreateId(ITopologySource source)
        {
            return $"{source.Device.Udn}/{source.Index}/{source.Name}/{source.Type}";
        }

        void OnSourceListChanged(IEnumerable<ITopologySource> sourceList)
        {
            var split = CreateSplitSourceList(sourceList);
            // Configured sources come first, so when an id appears in both halves the configured
            // entry is kept. GroupBy with First removes duplicate ids, which ToDictionary would
            // otherwise reject with an exception.
            sources = split.ConfiguredSources.Concat(split.UnconfiguredSource)
                .GroupBy(p => p.Id)
                .Select(g => g.First())
                .ToDictionary(kvp => kvp.Id);

            // An empty half dispatches a clear rather than an add with an empty list.
            if (split.ConfiguredSources.Count > 0)
            {
                Dispatch(new SelectedRoomAddConfigured(roomId, split.ConfiguredSources));
            }
            else
            {
                Dispatch(new SelectedRoomClearConfigured(roomId));
            }

            if (split.UnconfiguredSource.Count > 0)
            {
                Dispatch(new SelectedRoomAddUnconfigured(roomId, split.UnconfiguredSource));
            }
            else
            {
                Dispatch(new SelectedRoomClearUnconfigured(roomId));
            }
        }

        void OnInvisibleSourceListChanged(IEnumerable<ITopologySource> sources)
        {
            // Only the count is dispatched, and it carries no room id.
            Dispatch(new SelectedRoomSetInvisibleExternalSourceCount(sources.Count()));
        }


        /// <summary>
        /// Each half keeps the order of the incoming list.
        /// </summary>
        SplitSourceList CreateSplitSourceList(IEnumerable<ITopologySource> sourceList)
        {
            var configuredSources = new List<Source>();
            var unconfiguredSources = new List<Source>();

            foreach (var source in sourceList)
            {
                var id = CreateId(source);
                var isConfigured = source.IsConfigured();

                var uiSource = new Source(roomId, id, source.Device.Udn, source.Name, source);
                if (isConfigured)
                {
                    configuredSources.Add(uiSource);
                }
                else
                {
                    unconfiguredSources.Add(uiSource);
                }
            }

            return new SplitSourceList(configuredSources, unconfiguredSources);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                enabledWatcher.Dispose();
                sourceWatcher?.Dispose();
                sourceWatcher = null;
                invisibleSourceWatcher?.Dispose();
                invisibleSourceWatcher = null;
                sources.Clear();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gives the tuple's two items readable names: Item1 holds the configured sources and Item2
        /// holds the unconfigured ones.
        /// </summary>
        class SplitSourceList : Tuple<IReadOnlyList<Source>, IReadOnlyList<Source>>
        {
            public SplitSourceList(IReadOnlyList<Source> configuredSources, IReadOnlyList<Source> unconfiguredSources) : base(configuredSources, unconfiguredSources) { }
            public IReadOnlyList<Source> ConfiguredSources => Item1;
            public IReadOnlyList<Source> UnconfiguredSource => Item2;

        }
    }
}
