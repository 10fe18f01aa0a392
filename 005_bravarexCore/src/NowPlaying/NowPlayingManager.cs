/*
 * Keeps the latest playback metadata in a BehaviorSubject and emits each update to subscribers of
 * WhenCurrentlyPlayingMetadataChanges. UpdateMetadata turns a null wrapper or a null inner
 * Metadata into a null emission, so observers receive null in both cases.
 */
using System;

using CyreTro.Os.App;
using System.Reactive.Subjects;

namespace bravarex.Core.NowPlaying
{
    internal class NowPlayingManager : IUpdatableNowPlayingManager, IDisposable
    {
        // Any update here will be propagated to all observers
        private BehaviorSubject<IMediaMetadata> currentPlayingMetadataObservable;

        public NowPlayingManager()
        {
            // Seeded with null, so anyone subscribing before the first update receives null at
            // once.
            currentPlayingMetadataObservable = new BehaviorSubject<IMediaMetadata>(null);
        }

        public ISubject<IMediaMetadata> WhenCurrentlyPlayingMetadataChanges => currentPlayingMetadataObservable;

        public void UpdateMetadata(IInfoMetadata infoMetadata)
        {
            if (infoMetadata == null || infoMetadata.Metadata == null)
            {
                currentPlayingMetadataObservable.OnNext(null);
                return;
            }
            currentPlayingMetadataObservable.OnNext(infoMetadata.Metadata);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                currentPlayingMetadataObservable.Dispose();
                // Once disposed the field is null, so UpdateMetadata must not be called
                // afterwards.
                currentPlayingMetadataObservable = null;
            }
        }
    }
}
