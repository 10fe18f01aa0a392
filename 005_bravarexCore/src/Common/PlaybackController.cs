/*
 * Turns play requests from browsing (play now, next, later, shuffle, from here) into store actions
 * for the selected room. Each request, whether a single datum, a list or a watchable snapshot,
 * reaches a private Do* method that hands PerformPlay a lambda dispatching the matching
 * SelectedRoom action. Snapshots are first read in throttled chunks on the watchable thread
 * through PlayDatumsFromSnapshot, except in ShufflePlay, which reads its snapshot directly.
 * PerformPlay dispatches radio stations and lone mixes at once. It expands anything else into
 * tracks through the track collector while a progress notification is updated, then dispatches on
 * success or shows an error notification on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using bravarex.Core.Browse;
using Core.Common.Notifications;
using bravarex.Core.Queue;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.Support.Extensions;
using MvvmCross;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using meldaTo;
using Redux;

namespace bravarex.Core.Common
{
    /**
     * This class provides a generic list of playback actions that operate on media datums.
     * Take note that implementations for different actions may differ depending on the type of
     * media being played and the source for the media.
     */
    public class PlaybackController : IPlaybackController, IDisposable
    {
        /// <summary>
        /// These are passed to ReadChunkedThrottled as the chunk size, the overall read cap and the
        /// limit on parallel requests. The cap is applied with Math.Min against the snapshot total.
        /// </summary>
        const uint kReadChunkSize = 100;
        const uint kMaxNumberToRead = 1000;
        const int kMaxNumberOfParallelRequests = 2;

        private readonly string mediaEndpointId;
        private readonly IWatchableThread watchableThread;
        private readonly ITagManager tagManager;
        private readonly IQueueManager queueManager;
        private readonly IBrowseManager browseManager;
        private readonly ITrackCollector trackCollector;
        /// <summary>
        /// Its token is used only by ShufflePlay's snapshot read, and Dispose disposes the source.
        /// </summary>
        private readonly CancellationTokenSource tokenSource;
        private readonly ILocalisedTextProvider textProvider;
        private readonly INotificationManager notificationManager;
        private readonly IStore store;
        private readonly IDatumShuffler datumShuffler;

        /// <summary>
        /// The same period is passed both to ReadChunkedThrottled and to the Moderate operator on
        /// collection progress in PerformPlay.
        /// </summary>
        private static readonly TimeSpan kRequestThrottling = TimeSpan.FromMilliseconds(333);

        /// <summary>
        /// A missing tag manager falls back to a new TagManager, and a missing queue manager or
        /// shuffler is resolved from the MvvmCross IoC container. The track collector is always
        /// resolved from the container, whatever the caller passes.
        /// </summary>
        public PlaybackController(
            string mediaEndpointId,
            IBrowseManager browseManager,
            ILocalisedTextProvider textProvider,
            INotificationManager notificationManager,
            IStore store,
            IWatchableThread thread,
            ITagManager tagManager = null,
            IQueueManager queueManager = null,
            IDatumShuffler datumShuffler = null)
        {
            this.mediaEndpointId = mediaEndpointId;
            this.browseManager = browseManager;
            this.textProvider = textProvider;
            this.notificationManager = notificationManager;
            this.queueManager = queueManager ?? Mvx.IoCProvider.Resolve<IQueueManager>();
            watchableThread = thread;

            this.tagManager = tagManager ?? new TagManager();

            trackCollector = Mvx.IoCProvider.Resolve<ITrackCollector>();

            tokenSource = new CancellationTokenSource();

            this.store = store;
            this.datumShuffler = datumShuffler ?? Mvx.IoCProvider.Resolve<IDatumShuffler>();
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does work, and that work is disposing the cancellation token
        /// source.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                tokenSource?.Dispose();
            }
        }

        #endregion IDisposable implementation

        /// <summary>
        /// Null returns false. A datum with an empty Type list returns true. A typed datum returns
        /// true only if it is a track, radio station, episode or mix (IsDeezerMix), and false for
        /// any other type.
        /// </summary>
        public bool ShouldPlayOnBrowse(IMediaDatum datum)
        {
            if (datum == null)
            {
                return false;
            }

            if (datum.Type.Any())
            {
                if (datum.IsTrack() || datum.IsRadioStation() || datum.IsEpisode() || datum.IsDeezerMix())
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        public bool CanPlay(IMediaDatum datum)
        {
            return datum.InsertAvailable();
        }

        public void PlayNow(IMediaDatum datum)
        {
            PlayNow(new[] { datum });
        }

        public void PlayNow(IEnumerable<IMediaDatum> datums)
        {
            DoPlayNow(datums, null);
        }

        /// <summary>
        /// Snapshot overloads go through PlayDatumsFromSnapshot. It shows the collecting
        /// notification first and passes it on, so PerformPlay reuses it instead of creating a
        /// second one.
        /// </summary>
        public void PlayNow(IWatchableSnapshot<IMediaDatum> snapshot)
        {
            PlayDatumsFromSnapshot(snapshot, DoPlayNow);
        }

        /// <summary>
        /// Empty input dispatches nothing. List input arrives with a null notification, so
        /// PerformPlay creates its own when it needs one.
        /// </summary>
        private void DoPlayNow(IEnumerable<IMediaDatum> datums, INotification notification)
        {
            if (datums.Any())
            {
                PerformPlay(datums, notification,
                    (source, playableDatums) => { Dispatch(new SelectedRoomPlayNow(source, playableDatums)); });
            }
        }

        public void PlayNext(IMediaDatum datum)
        {
            PlayNext(new[] { datum });
        }

        public void PlayNext(IEnumerable<IMediaDatum> datums)
        {
            DoPlayNext(datums, null);
        }

        public void PlayNext(IWatchableSnapshot<IMediaDatum> snapshot)
        {
            PlayDatumsFromSnapshot(snapshot, DoPlayNext);
        }

        /// <summary>
        /// Follows the same flow as DoPlayNow, and only the dispatched action differs.
        /// </summary>
        private void DoPlayNext(IEnumerable<IMediaDatum> datums, INotification notification)
        {
            if (datums.Any())
            {
                PerformPlay(datums, notification,
                    (source, playableDatums) => { Dispatch(new SelectedRoomPlayNext(source, playableDatums)); });
            }
        }

        public void PlayLater(IMediaDatum datum)
        {
            PlayLater(new[] { datum });
        }

        public void PlayLater(IEnumerable<IMediaDatum> datums)
        {
            DoPlayLater(datums, null);
        }

        public void PlayLater(IWatchableSnapshot<IMediaDatum> snapshot)
        {
            PlayDatumsFromSnapshot(snapshot, DoPlayLater);
        }

        /// <summary>
        /// Follows the same flow as DoPlayNow, but dispatches SelectedRoomPlayLater.
        /// </summary>
        private void DoPlayLater(IEnumerable<IMediaDatum> datums, INotification notification)
        {
            if (datums.Any())
            {
                PerformPlay(datums, notification,
                    (source, playableDatums) => { Dispatch(new SelectedRoomPlayLater(source, playableDatums)); });
            }
        }

        public void ShufflePlay(IMediaDatum datum)
        {
            ShufflePlay(new[] { datum });
        }

        /// <summary>
        /// Unlike the other snapshot overloads, this reads the whole Total range with the
        /// controller's token, without the read cap or an initial notification. It passes each
        /// fragment delivered to the read callback to DoShufflePlay.
        /// </summary>
        public void ShufflePlay(IWatchableSnapshot<IMediaDatum> snapshot)
        {
            snapshot.Read(0, snapshot.Total, tokenSource.Token, fragment => { DoShufflePlay(fragment.Data, null); });
        }

        public void ShufflePlay(IEnumerable<IMediaDatum> datums)
        {
            DoShufflePlay(datums, null);
        }

        /// <summary>
        /// Dispatches SelectedRoomPlayNow with shouldShuffle and shouldClearQueue set, so collected
        /// tracks are reordered by the datum shuffler and the queue is emptied before dispatch.
        /// Radio and lone-mix input skips collection, so neither step applies to it.
        /// </summary>
        private void DoShufflePlay(IEnumerable<IMediaDatum> datums, INotification notification)
        {
            if (datums.Any())
            {
                PerformPlay(datums, notification,
                    (source, playableDatums) => { Dispatch(new SelectedRoomPlayNow(source, playableDatums)); },
                    null, true, true);
            }
        }

        public void PlayFromHere(IMediaDatum datumToStartPlaybackFrom, IEnumerable<IMediaDatum> datumsInParent)
        {
            DoPlayFromHere(datumToStartPlaybackFrom, datumsInParent, null);
        }

        public void PlayFromHere(IMediaDatum datumToStartPlaybackFrom, IWatchableSnapshot<IMediaDatum> parentSnapshot)
        {
            PlayDatumsFromSnapshot(parentSnapshot, (datums, notification) =>
            {
                DoPlayFromHere(datumToStartPlaybackFrom, datums, notification);
            });
        }

        private void DoPlayFromHere(IMediaDatum datumToStartPlaybackFrom, IEnumerable<IMediaDatum> datumsInParent,
            INotification notification)
        {
            // A null start datum is only logged, and nothing is played.
            if (datumToStartPlaybackFrom != null)
            {
                // The title is read through the tag manager's audio title tag and fills the {0}
                // slot of whichever localised message is chosen.
                string title = datumToStartPlaybackFrom[tagManager.Audio.Title].Value;

                // With two or more parent datums the message says playback started from the title;
                // with zero or one it says the title is playing. This message replaces the "Adding
                // N tracks" text once collection completes.
                string notificationMessage = datumsInParent.Count() > 1
                    ? string.Format(textProvider.Text("PlaybackController.PlayfromHere.StartedMultiple", $"Started playback from {title}"), title)
                    : string.Format(textProvider.Text("PlaybackController.PlayfromHere.StartedSingle", $"Playing {title}"), title);

                // All parent datums are collected, and the start datum is passed alongside them in
                // SelectedRoomPlayFromHere.
                PerformPlay(datumsInParent, notification,
                    (source, playableDatums) =>
                    {
                        Dispatch(new SelectedRoomPlayFromHere(source, playableDatums, datumToStartPlaybackFrom));
                    }, notificationMessage);
            }
            else
            {
                Mvx.IoCProvider.Resolve<ILog>().With("PlaybackController", "PlayFromHere").Write("Null datum provided");
            }
        }

        /// <summary>
        /// Checks the datum's types in order: radio, then podcast or episode, then mix. An empty
        /// Type list or any other type falls back to Playlist.
        /// </summary>
        private ETargetSource SelectTargetSource(IMediaDatum mediaDatum)
        {
            if (mediaDatum.Type.Any())
            {
                if (mediaDatum.IsRadioStation())
                {
                    return ETargetSource.Radio;
                }
                else if (mediaDatum.IsPodcast() || mediaDatum.IsEpisode())
                {
                    return ETargetSource.Podcast;
                }
                else if (mediaDatum.IsDeezerMix())
                {
                    return ETargetSource.Mix;
                }
            }

            return ETargetSource.Playlist;
        }

        private void Dispatch(IAction action)
        {
            store.Dispatch(action);
        }

        /// <summary>
        /// Looks up the endpoint proxy by the controller's endpoint id. It asks the track collector
        /// to expand the datums into tracks, with the provider's current language as the only
        /// language and no cancellation. A missing endpoint yields an already-faulted task instead
        /// of a throw, so PerformPlay's continuation reports it as a collection error.
        /// </summary>
        private Task<IEnumerable<IMediaDatum>> CollectPlayableDatums(IEnumerable<IMediaDatum> datums,
            TrackCollectionProgressCallback progressCallback)
        {
            var proxy = browseManager.MediaEndpoint(mediaEndpointId);

            if (proxy != null)
            {
                return trackCollector.Collect(
                    proxy,
                    datums,
                    CancellationToken.None,
                    new[] { textProvider.Language },
                    progressCallback);
            }

            var promise = new TaskCompletionSource<IEnumerable<IMediaDatum>>();
            promise.SetException(
                new Exception($"The endpoint with the given id({mediaEndpointId}) is not available"));

            return promise.Task;
        }

        private void PerformPlay(IEnumerable<IMediaDatum> datums, INotification initialNotification,
            Action<ETargetSource, IEnumerable<IMediaDatum>> playAction, string notificationMessage = null,
            bool shouldShuffle = false, bool shouldClearQueue = false)
        {
            // This is a bit ugly but it's useful to fail fast as it let us know immediately
            // in native code if we dispatch any incomplete collections to its respective backend.
            // Airable and Deezer sources provide incomplete collections with null datum and
            // will later issue udpate callbacks when item data has become available.
            if (datums.Any(x => x == null))
            {
                // Nothing is dispatched, and any notification passed in is left as it is.
                Mvx.IoCProvider.Resolve<ILog>().With("PlaybackController", "PerformPlay")
                    .Write(
                        "WARN: Requested to play on a collection of datums containing some null entries. Assuming this is an incomplete Airable/Deezer snapshot and a later callback will provide all items.");
                return;
            }

            // Only the first datum decides the target source, so a mixed list is handled as that
            // first item's kind. datums.First() needs a non-empty sequence, which the Do* callers
            // check.
            ETargetSource targetSource = SelectTargetSource(datums.First());
            // Radio skips track collection. Any collecting notification is dismissed, a fixed
            // notice formatted with 1 ("Adding 1 tracks") is shown, and the datums are dispatched
            // as given.
            if (targetSource == ETargetSource.Radio)
            {
                if (initialNotification != null)
                {
                    notificationManager.DismissNotification(initialNotification.Id);
                }

                var builder = new NotificationBuilder(
                    this,
                    string.Format(textProvider.Text("PlaybackController.CollectedTracks.Info", "Adding {0} tracks"), 1),
                    () => store, ENotificationPriority.Info, ENotificationOptions.None);

                notificationManager.ShowNotification(builder.Build());

                playAction.Invoke(targetSource, datums);
            }
            else if (targetSource == ETargetSource.Mix && datums.Count() == 1 && datums.First().IsDeezerMix())
            {
                if (initialNotification != null)
                {
                    notificationManager.DismissNotification(initialNotification.Id);
                }

                var builder = new NotificationBuilder(
                    this,
                    string.Format(textProvider.Text("PlaybackController.CollectedTracks.Info", "Adding {0} tracks"), 1),
                    () => store, ENotificationPriority.Info, ENotificationOptions.None);

                notificationManager.ShowNotification(builder.Build());

                playAction.Invoke(targetSource, datums);
            }
            else
            {
                // Reuses the notification created for a snapshot read, or else shows a new
                // updatable one at 1% progress.
                INotification notification = initialNotification ?? ShowInitialCollectionNotification();

                // Used to limit progress update requests by only sending updates when
                // the rate limit period stop receiving events.
                var observableCollectionProgress = new Subject<int>();
                // Each progress callback pushes the collected count into the subject. Updates that
                // reach this subscriber set the notification to a fixed 50% with the count in its
                // text, for example "Collecting tracks (42)". Counts of 0 or 1 are ignored.
                IDisposable progressWatcher = observableCollectionProgress.Moderate(kRequestThrottling)
                    .Subscribe(tracksCollected =>
                    {
                        // Skips an update that arrives after the continuation has disposed the
                        // subject.
                        if (observableCollectionProgress.IsDisposed == false)
                        {
                            if (tracksCollected > 1)
                            {
                                string trackCollectionMessage =
                                    $"{textProvider.Text("PlaybackController.CollectingTracks.Info", "Collecting tracks")} ({tracksCollected.ToString()})";
                                notification.UpdateProgress(50, trackCollectionMessage);
                            }
                        }
                    });

                // Collection runs asynchronously. With no continuation options, the continuation
                // runs whether the task completes, is cancelled or faults.
                CollectPlayableDatums(datums, (_, tracksCollected) =>
                    {
                        // Once a native message is sent, the throttling will trigger
                        observableCollectionProgress.OnNext(tracksCollected);
                    })
                    .ContinueWith(t =>
                    {
                        // The progress pipeline is completed and disposed before the outcome is
                        // handled, so no throttled update can follow the final 100% or error
                        // state.
                        observableCollectionProgress.OnCompleted();
                        progressWatcher.Dispose();
                        observableCollectionProgress.Dispose();

                        // A cancelled collection leaves the notification unchanged and dispatches
                        // nothing.
                        if (t.IsCanceled)
                        {
                            return; // Operation was cancelled
                        }

                        if (t.IsFaulted)
                        {
                            // GetBaseException unwraps the AggregateException to its innermost
                            // cause, such as the missing-endpoint exception, before it is logged.
                            ReportCollectionError(notification.Id, t.Exception.GetBaseException());
                        }
                        else
                        {
                            // Without a caller message, the final text counts the collected
                            // tracks: an album expanding to 12 tracks gives "Adding 12 tracks".
                            // PlayFromHere supplies its own message instead.
                            string finalNotificationMessage = String.IsNullOrEmpty(notificationMessage)
                                ? string.Format(
                                    textProvider.Text("PlaybackController.CollectedTracks.Info",
                                        "Adding {0} tracks"), t.Result.Count())
                                : notificationMessage;

                            notification.UpdateProgress(100, finalNotificationMessage);

                            IEnumerable<IMediaDatum> datumsToAdd = t.Result;

                            if (shouldShuffle)
                            {
                                datumsToAdd = datumShuffler.ShuffleDatums(datumsToAdd);
                            }

                            // The queue is cleared only after collection succeeds, just before
                            // dispatch, so a failed or cancelled collection leaves the queue
                            // intact.
                            if (shouldClearQueue)
                            {
                                queueManager.DeleteAll();
                            }

                            playAction.Invoke(targetSource, datumsToAdd);
                        }
                    });
            }
        }

        /// <summary>
        /// Shows the collecting notification, then reads at most kMaxNumberToRead items. A snapshot
        /// with Total 250 reads 250; one with Total 5000 reads 1000. On a fault it reports the
        /// error and yields false; otherwise it yields true. A cancelled read skips the
        /// continuation, so the returned task is cancelled and the notification stays.
        /// </summary>
        private Task<bool> PlayDatumsFromSnapshot(IWatchableSnapshot<IMediaDatum> snapshot,
            Action<IEnumerable<IMediaDatum>, INotification> playbackCallback)
        {
            uint numOfDatumsToRead = Math.Min(kMaxNumberToRead, snapshot.Total);
            var ct = CancellationToken.None;

            INotification notification = ShowInitialCollectionNotification();

            return snapshot.ReadChunkedThrottled(
                    watchableThread,
                    kReadChunkSize,
                    kMaxNumberOfParallelRequests,
                    numOfDatumsToRead,
                    ct,
                    kRequestThrottling)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        ReportCollectionError(notification.Id, t.Exception.GetBaseException());
                        return false;
                    }

                    // The continuation runs synchronously on whichever thread finished the read.
                    // The callback is therefore scheduled onto the watchable thread before any
                    // play logic or store dispatch runs.
                    watchableThread.Schedule(() => playbackCallback.Invoke(t.Result, notification));
                    return true;
                }, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Shows an updatable info notification at 1% and returns it, so PerformPlay can later move
        /// it to 50% and then 100%.
        /// </summary>
        private INotification ShowInitialCollectionNotification()
        {
            var builder = new NotificationBuilder(
                this,
                textProvider.Text("PlaybackController.CollectingTracks.Info", "Collecting tracks"),
                () => store, ENotificationPriority.Info, ENotificationOptions.Updatable);

            builder.SetInitialProgressPercentage(1);
            var notification = builder.Build();

            notificationManager.ShowNotification(notification);
            return notification;
        }

        /// <summary>
        /// Replaces the progress notification with a non-updatable error notification, and logs the
        /// exception through the logger resolved from the IoC container.
        /// </summary>
        private void ReportCollectionError(uint collectionNotificationId, Exception ex)
        {
            var builder = new NotificationBuilder(
                this,
                textProvider.Text("PlaybackController.CollectingTracks.Error",
                    "Failed to collect tracks"),
                () => store, ENotificationPriority.Error, ENotificationOptions.None);

            // Remove progress and add failure notification
            notificationManager.DismissNotification(collectionNotificationId);
            notificationManager.ShowNotification(
                builder.Build()
            );

            // Output to log for internal detective work
            Mvx.IoCProvider.Resolve<ILog>().With("PlaybackController", "ReportCollectionError")
                .Write("Track collection failed", ex);
        }
    }
}
