/*
 * Base controller for one topology source: it forwards each transport command to the given
 * ITransportController and owns a cancellation token source that spans the subscription's
 * lifetime. The constructor calls Subscribe and Dispose calls Unsubscribe. Subclasses override
 * both to attach and detach a device proxy, calling the base first so the token exists before they
 * use it and is cancelled before they release the proxy.
 */
using System;
using System.Threading;

namespace CyreTro.Os.App
{
    class SourceController : ISourceController
    {
        // Note: Currently lazy loaded presets in PlayManager rely on each
        // ISourceController having a single persistent ISnapshot object during its
        // lifetime.  If there is to be any change to this then it is required to
        // re-implement lazy loading of presets.

        protected bool iDisposed;
        protected readonly IWatchableThread iThread;
        protected readonly ITopologySource iSource;
        protected readonly IWatchableSourceState iSourceState;
        protected readonly IWatchableTransportState iTransportState;
        private readonly ITransportController iTransportController;
        protected readonly meldaTo.ILog iLog;

        // This must be disposed when unsubscribing.
        // It is created in Subscribe() and destroyed in Unsubscribe().
        protected CancellationTokenSource cancellationTokenSource = null;

        public SourceController(IWatchableThread aThread, ITopologySource aSource, IWatchableSourceState aSourceState,
                                IWatchableTransportState aTransportState, ITransportController aTransportController, meldaTo.ILog aLog)
        {
            iThread = aThread;
            iSource = aSource;
            iSourceState = aSourceState;
            iTransportState = aTransportState;
            iTransportController = aTransportController;
            iLog = aLog;
            // Subscribe is virtual, so a subclass override runs here, before the subclass
            // constructor body.
            Subscribe();
        }

        protected virtual void Subscribe()
        {
            // Asserts that Subscribe is not entered twice without an Unsubscribe in between.
            Do.Assert(cancellationTokenSource == null);
            cancellationTokenSource = new CancellationTokenSource();
        }

        protected virtual void Unsubscribe()
        {
            // The null-conditional calls let Unsubscribe run even when no token source exists;
            // cancelling before disposing cancels the token passed to any pending request.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
            // Resets both source state flags to false, so watchers stop seeing a snapshot or
            // next-track info from this controller.
            CloseState();
        }

        private void CloseState()
        {
            iSourceState.HasSnapshot.Update(false);
            iSourceState.HasInfoNext.Update(false);
        }

        public virtual void Dispose()
        {
            // A second Dispose trips this assertion instead of unsubscribing twice.
            Do.Assert(!iDisposed);
            Unsubscribe();
            iDisposed = true;
        }

        // ISourceController
        public virtual IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => throw new NotSupportedException();

        // ITransportController
        public virtual void Play()
        {
            // Each transport call below passes straight through unless a subclass overrides it.
            iTransportController.Play();
        }
        public virtual void Pause()
        {
            iTransportController.Pause();
        }
        public virtual void Stop()
        {
            iTransportController.Stop();
        }
        public virtual void Previous()
        {
            iTransportController.Previous();
        }
        public virtual void Next()
        {
            iTransportController.Next();
        }
        public virtual void Seek(uint aSeconds)
        {
            iTransportController.Seek(aSeconds);
        }
        public virtual void SeekRelative(int aSeconds)
        {
            iTransportController.SeekRelative(aSeconds);
        }
        public virtual void SetRepeat(bool aValue)
        {
            iTransportController.SetRepeat(aValue);
        }
        public virtual void SetShuffle(bool aValue)
        {
            iTransportController.SetShuffle(aValue);
        }
    }
}
