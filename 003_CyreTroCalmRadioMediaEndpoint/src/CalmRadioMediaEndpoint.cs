/*
 * Exposes the radio service as a media endpoint with two fixed tabs, channel categories and
 * favourite channels, browsed through sessions made on the watchable thread. The constructor
 * builds one BrowseTreeSupport for kId and shares it with the datum factory, the favourites
 * manager and every session, so they all judge datums by the same service id. One
 * CancellationTokenSource is shared: the favourites manager gets the source itself, and each
 * session gets its token. Changes reported by the favourites manager are raised again as
 * EventFavouritesChanged. Dispose cancels that source first, then tears down the subscription, the
 * favourites manager and the client the endpoint was given.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.CalmRadio.MediaEndpoint
{
    /// <summary>
    /// The radio service as a media endpoint: two tabs, the channel categories and the user's favourite
    /// channels; channels are favourited through the service.
    /// </summary>
    public class CalmRadioMediaEndpoint : IStreamingServiceMediaEndpoint, IMediaEndpointFavourites
    {
        public const string kId = "calmradio.com";
        private const string kName = "Calm Radio";

        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly CalmRadioClient iClient;
        private readonly Func<string[], ILocalisation> iLocalisation;
        private readonly meldaTo.ILog iLog;
        private readonly IBrowseTreeSupport iBrowseTreeSupport;
        private readonly CalmRadioMediaDatumFactory iFactory;
        private readonly CalmRadioFavouritesManager iFavourites;
        private readonly IDisposable iFavouritesSubscription;
        /// <summary>
        /// One source for the endpoint's whole life; its token is never replaced, so sessions
        /// created after Dispose get a token that is already cancelled.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource = new CancellationTokenSource();

        public CalmRadioMediaEndpoint(ITagManager aTagManager, IWatchableThread aWatchableThread, CalmRadioClient aClient, Func<string[], ILocalisation> aLocalisation, meldaTo.ILog aLog)
        {
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iLocalisation = aLocalisation;
            iLog = aLog;
            iBrowseTreeSupport = new BrowseTreeSupport(kId, aTagManager);
            // The factory is given the client's ArtworkServer when the endpoint is built, so it
            // holds whatever value that property has at this point.
            iFactory = new CalmRadioMediaDatumFactory(aTagManager, iBrowseTreeSupport, aClient.ArtworkServer);
            iFavourites = new CalmRadioFavouritesManager(aLog, aClient, iBrowseTreeSupport, iCancellationTokenSource);
            iFavouritesSubscription = iFavourites.WhenFavouritesChange.Subscribe(_ => EventFavouritesChanged?.Invoke(this, EventArgs.Empty));
        }

        public IDevice Device => null;
        public string Id => kId;
        public string Name => kName;
        public string Udn => kId;
        public string Artwork => SpecialUri.MakeSpecialUri(kId);
        public string ModelName => kName;
        public string ModelInfo => string.Empty;
        public IEnumerable<string> Attributes => new string[0];

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, string[] aLocale)
        {
            // A localisation is built from aLocale for each session, while the client, factory,
            // favourites manager and token are shared by all sessions.
            iWatchableThread.Schedule(() => aCallback(new CalmRadioMediaEndpointSession(iTagManager, iWatchableThread, iClient, iLocalisation(aLocale), iCancellationTokenSource.Token, iFavourites, iLog, iFactory, iBrowseTreeSupport)));
        }

        /// <summary>
        /// The session lists the categories under the Featured tag and the favourite channels under Favourites.
        /// </summary>
        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            // Each tab is a "label,tagId" pair. "Channels" maps to the Featured tag's Id and
            // "Favourites" to the Favourites tag's Id; the session reads those tags to choose what
            // to list.
            aCallback(new[] { $"Channels,{iTagManager.Browse.Featured.Id}", $"Favourites,{iTagManager.Browse.Favourites.Id}" });
        }

        public Task<IMediaMetadata> GetFurtherInfo(IMediaMetadata aMetadata, CancellationToken aCancellationToken)
        {
            return Task.FromResult(aMetadata);
        }

        public event EventHandler EventFavouritesChanged;

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange => iFavourites.WhenFavouritesChange;

        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // The callback runs whether or not SetFavourited faulted, so the caller is always
            // released. A fault is only logged.
            iFavourites.SetFavourited(aMediaDatum, aState).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    iLog.Write($"CalmRadio: failed to set favourite {t.Exception.GetBaseException()}\n");
                }
                aCallback?.Invoke();
            });
        }

        public bool IsFavourited(IMediaDatum aMediaDatum) => iFavourites.IsFavourited(aMediaDatum);

        public bool CanFavourite(IMediaDatum aMediaDatum) => iFavourites.CanFavourite(aMediaDatum);

        /// <summary>
        /// The endpoint disposes the client it was handed, so that client must not be used after
        /// this call. Cancelling comes first, before the favourites manager and client that work
        /// under that token are disposed.
        /// </summary>
        public void Dispose()
        {
            iCancellationTokenSource.Cancel();
            // The subscription is ended before the manager that produces the changes is disposed.
            iFavouritesSubscription.Dispose();
            iFavourites.Dispose();
            iClient.Dispose();
        }
    }
}
