/*
 * Turns media data and presets into calls on an IPlaylistWriter, reading each item's URL from the
 * tag manager's Audio.Uri tag. Play, PlayNext and PlayLater place the first item with InsertEnd or
 * InsertNext and then chain the rest one by one after the identifier each insert returns, so the
 * items keep their given order; only the first successful insert may start playback. The chunked
 * variants do the same but run every writer call through a watchable thread and return the last
 * identifier, which a caller can pass back to ContinueChunkedInsert for the next chunk. A full
 * playlist ends any insert run quietly, keeping what was already added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace CyreTro.Os.App
{
    internal class StandardPlaylistWriter : IStandardPlaylistWriter
    {
        #region Constructors

        public StandardPlaylistWriter(ITagManager tagManager, IPlaylistWriter playlistWriter, meldaTo.ILog log)
        {
            this.tagManager = tagManager;
            this.playlistWriter = playlistWriter;
            this.log = log;
        }

        #endregion

        #region Public Methods

        #region From IStandardPlaylistWriter

        #region From IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        { }

        #region Interface implementation

        public Task Play(IMediaDatum datum)
        {
            return Play(new IMediaDatum[] { datum });
        }

        public Task Play(IEnumerable<IMediaDatum> datums)
        {
            // Appends and asks for playback to start; PlayLater below differs only by passing
            // false.
            return InsertEnd(datums.ToArray(), true);
        }

        public Task PlayNext(IMediaDatum datum)
        {
            return PlayNext(new IMediaDatum[] { datum });
        }

        public Task PlayNext(IEnumerable<IMediaDatum> datums)
        {
            // Items are placed via the writer's InsertNext, and playback is never started.
            return InsertNext(datums.ToArray(), false);
        }

        public Task PlayLater(IMediaDatum datum)
        {
            return PlayLater(new IMediaDatum[] { datum });
        }

        public Task PlayLater(IEnumerable<IMediaDatum> datums)
        {
            return InsertEnd(datums.ToArray(), false);
        }

        public Task PlayFromHere(IEnumerable<IMediaDatum> datumsToPlayFrom, IEnumerable<IMediaDatum> priorDatumsFromParentCollection)
        {
            // Runs three steps in sequence: clear the playlist, insert the items to play with
            // playback starting, then insert the prior items without playback. Each continuation
            // rethrows the antecedent's base exception, so a failure skips the later steps and
            // faults the returned task with the unwrapped exception. NotOnCanceled cancels a
            // continuation instead of running it when a step was canceled. Unwrap flattens each
            // Task<Task> so the next step waits for the inner insert to finish.
            return DeleteAll()
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        throw t.Exception.GetBaseException();

                    return InsertBeginning(datumsToPlayFrom, true);
                },
                    TaskContinuationOptions.NotOnCanceled)
                .Unwrap()
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        throw t.Exception.GetBaseException();

                    // The prior items start again from a null insertion point, not after the last
                    // item of the first run.
                    return InsertBeginning(priorDatumsFromParentCollection, false);
                },
                    TaskContinuationOptions.NotOnCanceled)
                .Unwrap();
        }

        public Task<IMediaPresetIdentifier> PlayNowChunked(IWatchableThread thread, IEnumerable<IMediaDatum> datums)
        {
            // Returns the identifier of the last added item, or null when datums is empty or the
            // playlist fills up; callers continue from it with ContinueChunkedInsert.
            return InsertEndAndReturnLastAdd(thread, datums.ToArray(), true);
        }

        public Task<IMediaPresetIdentifier> PlayNextChunked(IWatchableThread thread, IEnumerable<IMediaDatum> datums)
        {
            return InsertNextAndReturnLastAdd(thread, datums.ToArray(), false);
        }

        public Task<IMediaPresetIdentifier> PlayLaterChunked(IWatchableThread thread, IEnumerable<IMediaDatum> datums)
        {
            return InsertEndAndReturnLastAdd(thread, datums.ToArray(), false);
        }

        public Task<IMediaPresetIdentifier> ContinueChunkedInsert(IWatchableThread thread, IMediaPresetIdentifier playlistPointToAddFrom, IEnumerable<IMediaDatum> datums)
        {
            // Chains the new items after playlistPointToAddFrom, never starting playback.
            return InsertAndReturnLastAdd(thread, playlistPointToAddFrom, datums.ToArray(), false);
        }

        public Task Delete(IMediaPreset preset)
        {
            return DoDelete(new IMediaPreset[] { preset });
        }

        public Task Delete(IEnumerable<IMediaPreset> presets)
        {
            // Presets are deleted last to first, one at a time; each delete is awaited before the
            // next is issued.
            return DoDelete(presets.Reverse().ToList());
        }

        private async Task DoDelete(IReadOnlyList<IMediaPreset> presets)
        {
            foreach (var mediaPreset in presets)
            {
                await playlistWriter.Delete(mediaPreset.CreateIdentifier());
            }
        }

        public Task DeleteAll()
        {
            return playlistWriter.DeleteAll();
        }

        public Task Reorder(IMediaPreset afterPreset, IMediaPreset mediaPreset)
        {
            return Reorder(afterPreset, new IMediaPreset[]{mediaPreset});
        }

        public Task Reorder(IMediaPreset afterPreset, IEnumerable<IMediaPreset> mediaPresetList)
        {
            // A null afterPreset passes a null identifier through as the insertion point.
            return DoReorder(afterPreset?.CreateIdentifier(), mediaPresetList.ToList());
        }

        /// <summary>
        /// Moves each preset by deleting it, inserting it again with its URL after insertId, and
        /// then advancing insertId to the new identifier, so the moved presets end up contiguous in
        /// list order. For example, moving [A, B] after X gives X, A, B. Playback is never started.
        /// </summary>
        private async Task DoReorder(IMediaPresetIdentifier afterId, IReadOnlyList<IMediaPreset> presets)
        {
            if (presets.Count == 0)
                return;
            var insertId = afterId;
            foreach (var preset in presets)
            {
                var url = preset[tagManager.Audio.Uri]?.Value;
                Do.Assert(!string.IsNullOrWhiteSpace(url));
                await playlistWriter.Delete(preset.CreateIdentifier());
                insertId = await playlistWriter.Insert(insertId, url, preset, false);
            }
        }

        public uint TracksMax
        {
            get { return playlistWriter.TracksMax; }
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #region Private Members

        /// <summary>
        /// Inserts each datum after the identifier returned by the previous insert, so afterId
        /// walks forward and order is kept. Asserts that every datum is playable and has a
        /// non-blank URL.
        /// </summary>
        private async Task Insert(IMediaPresetIdentifier afterId, IReadOnlyList<IMediaDatum> datums,
            Boolean startPlaying)
        {
            if (datums.Count == 0)
                return;

            foreach (var datum in datums)
            {
                Do.Assert(IsPlayable(datum));
                var url = datum[tagManager.Audio.Uri]?.Value;
                Do.Assert(!string.IsNullOrWhiteSpace(url));
                try
                {
                    afterId = await playlistWriter.Insert(afterId, url, datum, startPlaying);
                    // Only the first successful insert may start playback; later ones are added
                    // without it.
                    startPlaying = false;
                }
                catch (PlaylistFullException)
                {
                    // A full playlist ends the run without error: items inserted before it remain
                    // and the rest are dropped. Other exceptions propagate.
                    return;
                }
            }
        }

        private async Task InsertNext(IReadOnlyList<IMediaDatum> datums, Boolean startPlaying)
        {
            if (datums.Count == 0)
                return;

            Do.Assert(IsPlayable(datums[0]));
            var url = datums[0][tagManager.Audio.Uri]?.Value;
            Do.Assert(!string.IsNullOrWhiteSpace(url));
            IMediaPresetIdentifier afterId;
            try
            {
                afterId = await playlistWriter.InsertNext(url, datums[0], startPlaying);
            }
            catch (PlaylistFullException)
            {
                return;
            }

            // The remaining items follow the first, chained from its identifier.
            await Insert(afterId, datums.Skip(1).ToArray(), false);
        }

        private Task InsertBeginning(IEnumerable<IMediaDatum> datums, Boolean startPlaying)
        {
            // Starts the chain from a null identifier.
            return Insert(null, datums.ToArray(), startPlaying);
        }

        private async Task InsertEnd(IReadOnlyList<IMediaDatum> datums, Boolean startPlaying)
        {
            if (datums.Count == 0)
                return;
            // Unlike the other insert paths, a null or non-playable first item makes the whole
            // call do nothing instead of asserting.
            if (!IsPlayable(datums[0]))
                return;
            var url = datums[0][tagManager.Audio.Uri]?.Value;
            Do.Assert(!string.IsNullOrWhiteSpace(url));
            IMediaPresetIdentifier afterId;
            try
            {
                afterId = await playlistWriter.InsertEnd(url, datums[0], startPlaying);
            }
            catch (PlaylistFullException)
            {
                return;
            }

            await Insert(afterId, datums.Skip(1).ToArray(), false);
        }

        private Boolean IsPlayable(IMediaDatum datum)
        {
            if (datum == null)
                return false;

            // Playable means no types at all, or exactly one type that is the same instance as
            // tagManager.Audio.Episode. Reference equality is used, so an equal but different
            // object fails. Null is not playable.
            return !datum.Type.Any() || datum.Type.Count() == 1 && ReferenceEquals(datum.Type.First(), tagManager.Audio.Episode);
        }

        #region InsertAndReturnLastAdd

        /// <summary>
        /// Same chaining as Insert, but each writer call is handed to thread.Schedule and awaited
        /// through a TaskCompletionSource. Returns the last identifier, or null for empty input.
        /// </summary>
        private async Task<IMediaPresetIdentifier> InsertAndReturnLastAdd(IWatchableThread thread, IMediaPresetIdentifier afterId, IReadOnlyList<IMediaDatum> datums, Boolean startPlaying)
        {
            if (datums.Count == 0)
                return null;

            foreach (var datum in datums)
            {
                Do.Assert(IsPlayable(datum));
                var url = datum[tagManager.Audio.Uri]?.Value;
                Do.Assert(!string.IsNullOrWhiteSpace(url));
                try
                {
                    var tcs = new TaskCompletionSource<IMediaPresetIdentifier>();
                    // The scheduled insert reads afterId and startPlaying when it runs. They are
                    // reassigned only after its result arrives, so each insert sees the previous
                    // item's identifier.
                    thread.Schedule(() => playlistWriter.Insert(afterId, url, datum, startPlaying).ContinueWith(t =>
                    {
                        try
                        {
                            // Result throws an AggregateException when the insert faulted or was
                            // canceled. GetBaseException unwraps it so the awaiting code can catch
                            // PlaylistFullException by type.
                            tcs.TrySetResult(t.Result);
                        }
                        catch (Exception e)
                        {
                            tcs.TrySetException(e.GetBaseException());
                        }
                    }));
                    afterId = await tcs.Task;
                    startPlaying = false;
                }
                catch (PlaylistFullException)
                {
                    // Null here means the playlist filled, so the caller has no point to continue
                    // from.
                    return null;
                }
            }

            return afterId;
        }

        private async Task<IMediaPresetIdentifier> InsertNextAndReturnLastAdd(IWatchableThread thread, IReadOnlyList<IMediaDatum> datums, Boolean startPlaying)
        {
            if (datums.Count == 0)
                return null;

            Do.Assert(IsPlayable(datums[0]));
            var url = datums[0][tagManager.Audio.Uri]?.Value;
            Do.Assert(!string.IsNullOrWhiteSpace(url));
            IMediaPresetIdentifier afterId;
            try
            {
                var tcs = new TaskCompletionSource<IMediaPresetIdentifier>();
                thread.Schedule(() => playlistWriter.InsertNext(url, datums[0], startPlaying).ContinueWith(t =>
                {
                    try
                    {
                        tcs.TrySetResult(t.Result);
                    }
                    catch (Exception e)
                    {
                        tcs.TrySetException(e.GetBaseException());
                    }
                }));
                afterId = await tcs.Task;
            }
            catch (PlaylistFullException)
            {
                return null;
            }

            // The rest of the chunk is chained after the item placed by InsertNext.
            return await InsertAndReturnLastAdd(thread, afterId, datums.Skip(1).ToArray(), false);
        }

        private async Task<IMediaPresetIdentifier> InsertEndAndReturnLastAdd(IWatchableThread thread, IReadOnlyList<IMediaDatum> datums, Boolean startPlaying)
        {
            if (datums.Count == 0)
                return null;

            Do.Assert(IsPlayable(datums[0]));
            var url = datums[0][tagManager.Audio.Uri]?.Value;
            Do.Assert(!string.IsNullOrWhiteSpace(url));
            IMediaPresetIdentifier afterId;
            try
            {
                var tcs = new TaskCompletionSource<IMediaPresetIdentifier>();
                thread.Schedule(() => playlistWriter.InsertEnd(url, datums[0], startPlaying).ContinueWith(t =>
                {
                    try
                    {
                        tcs.TrySetResult(t.Result);
                    }
                    catch (Exception e)
                    {
                        tcs.TrySetException(e.GetBaseException());
                    }
                }));
                afterId = await tcs.Task;
            }
            catch (PlaylistFullException)
            {
                return null;
            }

            return await InsertAndReturnLastAdd(thread, afterId, datums.Skip(1).ToArray(), false);
        }

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Supplies the Audio.Uri tag that yields each item's URL and the Audio.Episode type that
        /// IsPlayable checks.
        /// </summary>
        private readonly ITagManager tagManager;
        private IPlaylistWriter playlistWriter;
        private meldaTo.ILog log;

        #endregion
    }
}
