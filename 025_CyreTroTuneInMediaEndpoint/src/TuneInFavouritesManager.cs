/*
 * Keeps a set of preset ids that Refresh rebuilds from the user's presets and IsFavourited reads,
 * both under a lock, because Refresh replaces the set after an await while other callers may be
 * reading it. Toggling adds or removes one preset through the client and then refreshes the whole
 * set, after which WhenFavouritesChange reports that the station and show tags may have changed.
 * Folder operations are passed to a FolderProvider that this class creates and disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// The user's TuneIn presets as the endpoint's favourites, and their preset folders.
    /// </summary>
    internal class TuneInFavouritesManager : ITuneInFavouritesManager
    {
        private const uint kChunkSize = 100;
        private readonly ITagManager iTagManager;
        private readonly TuneInClient iClient;
        private readonly IBrowseTreeSupport iBrowseTreeSupport;
        private readonly FolderProvider iFolderProvider;
        private readonly Subject<IEnumerable<ITag>> iFavouritesChanged = new Subject<IEnumerable<ITag>>();
        private readonly object iLock = new object();
        /// <summary>
        /// Replaced whole rather than changed in place, so a reader holding the lock sees either
        /// the old set or the new one.
        /// </summary>
        private HashSet<string> iPresets = new HashSet<string>();

        public TuneInFavouritesManager(ITagManager aTagManager, IWatchableThread aWatchableThread, TuneInClient aClient, IBrowseTreeSupport aBrowseTreeSupport)
        {
            iTagManager = aTagManager;
            iClient = aClient;
            iBrowseTreeSupport = aBrowseTreeSupport;
            iFolderProvider = new FolderProvider(aWatchableThread, aTagManager, aClient);
        }

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange { get { return iFavouritesChanged; } }

        public IWatchable<IEnumerable<IFolder>> WatchableFolders { get { return iFolderProvider.WatchableFolders; } }

        public void Update()
        {
            iFolderProvider.Update();
        }

        public void AddTo(string aFolderId, IMediaDatum aMediaDatum)
        {
            iFolderProvider.AddTo(aFolderId, aMediaDatum);
        }

        /// <summary>
        /// Stations and shows of this endpoint's tree can be favourited.
        /// </summary>
        public bool CanFavourite(IMediaDatum datum)
        {
            var id = Id(datum);
            // A datum from another endpoint's tree is refused; for this tree, the Browse.Id value
            // must name a station or a show.
            return iBrowseTreeSupport.Supports(datum) && (id.IsStation() || id.IsShow());
        }

        public bool IsFavourited(IMediaDatum datum)
        {
            var id = Id(datum);
            lock (iLock)
            {
                // A datum without a Browse.Id value is never reported as favourited.
                return id != null && iPresets.Contains(id);
            }
        }

        public async Task ToggleFavourited(IMediaDatum datum, bool shouldFavourite)
        {
            if (shouldFavourite)
                await iClient.AddUserPreset(null, Id(datum), iClient.CancellationToken);
            else
                await iClient.RemoveUserPreset(Id(datum), iClient.CancellationToken);
            // Re-reads all presets rather than editing the set, so it matches the service after
            // the change; if the add or remove fails, this refresh is skipped and the returned
            // task faults.
            await Refresh();
        }

        /// <summary>
        /// Reads the presets of the session's user; the endpoint calls it once it has the user name.
        /// </summary>
        internal async Task Refresh()
        {
            // The presets snapshot is read kChunkSize entries at a time with the client's token,
            // so disposing the client stops the read.
            var presets = await (await iClient.UserPresets(iClient.CancellationToken)).ReadChunked(kChunkSize, iClient.CancellationToken);
            lock (iLock)
            {
                // Presets without an id are dropped and duplicate ids collapse into one entry.
                iPresets = new HashSet<string>(presets.Select(p => p.Id).Where(id => id != null));
            }
            // Published outside the lock, naming the tags whose favourite state may now differ.
            iFavouritesChanged.OnNext(new[] { iTagManager.Radio.Station, iTagManager.Radio.Show });
        }

        private string Id(IMediaDatum datum)
        {
            return datum[iTagManager.Browse.Id]?.Value;
        }

        public void Dispose()
        {
            iFolderProvider.Dispose();
            iFavouritesChanged.Dispose();
        }
    }
}
