/*
 * Wires the pieces together: one TuneInClient shared by every session, a datum factory whose
 * browse-tree support marks items as this endpoint's, and a favourites manager built over both.
 * Sessions are created on the watchable thread and get the client's cancellation token, so
 * disposing the endpoint ends their requests too. Favourites and folders go to the manager, whose
 * change stream is also raised again as EventFavouritesChanged. Setting Username stores it in the
 * session and starts reading that user's presets, and Verify checks a password through the same
 * client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// The TuneIn directory as a media endpoint: its sessions browse and search the directory, stations
    /// and shows are favourited as the user's presets, and further info describes a station or show.
    /// </summary>
    public class TuneInMediaEndpoint : ITuneInEndpoint, IMediaEndpointFavourites, IFavouritingRequiresAuthenticationEndpoint
    {
        /// <summary>
        /// Also used as Udn and as the key of the artwork special URI.
        /// </summary>
        public const string kId = "tunein.com";
        private const uint kChunkSize = 100;
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly TuneInClient iClient;
        private readonly ILog iLog;
        private readonly TuneInMediaDatumFactory iDatumFactory;
        private readonly TuneInFavouritesManager iFavourites;
        private readonly IDisposable iFavouritesSubscription;

        public TuneInMediaEndpoint(ITagManager aTagManager, IWatchableThread aWatchableThread, TuneInClient aClient, ILog aLog)
        {
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iLog = aLog;
            iDatumFactory = new TuneInMediaDatumFactory(aTagManager, new BrowseTreeSupport(kId, aTagManager));
            iFavourites = new TuneInFavouritesManager(aTagManager, aWatchableThread, aClient, iDatumFactory.Support);
            // Bridges the observable to the event; the subscription is kept so Dispose can stop
            // the forwarding.
            iFavouritesSubscription = iFavourites.WhenFavouritesChange.Subscribe(_ => EventFavouritesChanged?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// No device backs this endpoint, so null is returned.
        /// </summary>
        public IDevice Device { get { return null; } }
        public string Id { get { return kId; } }
        public string Name { get { return "TuneIn"; } }
        public string Udn { get { return kId; } }
        public string Artwork { get { return SpecialUri.MakeSpecialUri(kId); } }
        public string ModelName { get { return "TuneIn"; } }
        public string ModelInfo { get { return string.Empty; } }
        public IEnumerable<string> Attributes { get { return new[] { "Search", "GetFurtherInfo" }; } }

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, string[] aLocale)
        {
            // The session is built and the callback run on the watchable thread, not on the
            // caller's.
            iWatchableThread.Schedule(() => aCallback(new TuneInMediaEndpointSession(iTagManager, iWatchableThread, iClient, aLocale, iClient.CancellationToken, iDatumFactory)));
        }

        /// <summary>
        /// The directory has no tabs; its root is browsed instead.
        /// </summary>
        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            aCallback(Enumerable.Empty<string>());
        }

        /// <summary>
        /// Adds the station's or show's description to a copy of the metadata; other items come back as they are.
        /// </summary>
        public async Task<IMediaMetadata> GetFurtherInfo(IMediaMetadata aMetadata, CancellationToken aCancellationToken)
        {
            var id = aMetadata[iTagManager.Browse.Id]?.Value;
            // The copy keeps the datum's own id when aMetadata is a datum and falls back to the
            // Browse.Id value otherwise; stations and shows are then told apart by that Browse.Id
            // value.
            var datum = new MediaDatum(aMetadata, (aMetadata as IMediaDatum)?.Id ?? id);
            if (id.IsStation())
            {
                // Only the first described entry is used; if there is none, the copy comes back
                // unchanged.
                var radio = (await iClient.DescribeRadio(id, aCancellationToken)).Body.FirstOrDefault();
                if (radio != null)
                    iDatumFactory.AddToRadio(datum, radio);
            }
            else if (id.IsShow())
            {
                var program = (await iClient.DescribeProgram(id, aCancellationToken)).Body.FirstOrDefault();
                if (program != null)
                    iDatumFactory.AddToProgram(datum, program);
            }
            return datum;
        }

        /// <summary>
        /// The station's schedule as markup, one line an entry.
        /// </summary>
        public async Task<string> GetRadioSchedule(string id, CancellationToken token)
        {
            var radio = (await iClient.DescribeRadio(id, token)).Body.FirstOrDefault();
            // A station the directory does not describe gives an empty string rather than an
            // error.
            if (radio == null)
                return string.Empty;
            // The schedule is fetched through the radio, which DescribeRadio deserialized with the
            // client, and read kChunkSize entries at a time.
            var schedule = await (await radio.GetSchedule()).ReadChunked(kChunkSize, token);
            return string.Concat(schedule.Select(s => s.Convert()));
        }

        public IWatchable<IEnumerable<IFolder>> WatchableFolders { get { return iFavourites.WatchableFolders; } }

        public void Update()
        {
            iFavourites.Update();
        }

        public void AddTo(string aFolderId, IMediaDatum aMediaDatum)
        {
            iFavourites.AddTo(aFolderId, aMediaDatum);
        }

        public event EventHandler EventFavouritesChanged;

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange { get { return iFavourites.WhenFavouritesChange; } }

        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // aCallback runs whether the toggle succeeded, failed or was cancelled; only faults
            // are logged, and none reaches the caller.
            iFavourites.ToggleFavourited(aMediaDatum, aState).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    iLog.Write("TuneIn: failed to set favourite {0}\n", t.Exception.GetBaseException());
                aCallback?.Invoke();
            });
        }

        public bool IsFavourited(IMediaDatum aMediaDatum)
        {
            return iFavourites.IsFavourited(aMediaDatum);
        }

        public bool CanFavourite(IMediaDatum aMediaDatum)
        {
            return iFavourites.CanFavourite(aMediaDatum);
        }

        public bool IsAuthenticated { get { return iClient.Session.IsAuthenticated; } }

        public string Username
        {
            get { return iClient.Session.Username; }
            set
            {
                iClient.Session.Username = value;
                // The presets are the user's: they are read once the user is known.
                iFavourites.Refresh().ContinueWith(t => iLog.Write("TuneIn: failed to read the presets {0}\n", t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Write-only; the stored password lives in the session, while Verify checks a candidate
        /// without storing it.
        /// </summary>
        public string Password { set { iClient.Session.Password = value; } }

        public Task<bool> Verify(string password)
        {
            // Uses the client's token, so disposing the endpoint cancels a pending check; a
            // refusal gives false while other failures fault the task.
            return iClient.VerifyPassword(password, iClient.CancellationToken);
        }

        public void Dispose()
        {
            // The subscription goes first so no event is raised from a manager being disposed; the
            // client goes last because the manager's requests use it.
            iFavouritesSubscription.Dispose();
            iFavourites.Dispose();
            iClient.Dispose();
        }
    }
}
