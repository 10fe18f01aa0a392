/*
 * Provides two transport controllers. One rejects every command with NotSupportedException. The
 * other forwards commands to an SDP proxy created for the source's device. The disc controller's
 * Subscribe requests that proxy asynchronously. When the callback runs, it stores the proxy,
 * mirrors the proxy's shuffle, repeat and transport state into the shared watchable state, and
 * enables next, previous, play mode and transport control. Unsubscribe tears down the watchers and
 * the proxy only if the callback has run. Commands go straight to the proxy field, which is set
 * only once that callback has completed.
 */
using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A controller for which no transport command applies: each of its nine overrides throws
    /// NotSupportedException.
    /// </summary>
    internal class TransportControllerEmpty : TransportController
    {
        internal TransportControllerEmpty(IWatchableTransportState aState, meldaTo.ILog aLog)
            : base(aState, aLog)
        { }

        public override void Next()
        {
            throw new NotSupportedException();
        }

        public override void Pause()
        {
            throw new NotSupportedException();
        }

        public override void Play()
        {
            throw new NotSupportedException();
        }

        public override void Previous()
        {
            throw new NotSupportedException();
        }

        public override void Seek(uint aSeconds)
        {
            throw new NotSupportedException();
        }

        public override void SeekRelative(int aSeconds)
        {
            throw new NotSupportedException();
        }

        public override void SetRepeat(bool aValue)
        {
            throw new NotSupportedException();
        }

        public override void SetShuffle(bool aValue)
        {
            throw new NotSupportedException();
        }

        public override void Stop()
        {
            throw new NotSupportedException();
        }
    }

    internal class TransportControllerDisc : TransportControllerSource
    {
        private IProxySdp iProxySdp;
        private IDisposable iWatcherShuffle;
        private IDisposable iWatcherRepeat;
        private IDisposable iWatcherTransportState;

        public TransportControllerDisc(ITopologySource aSource, IWatchableTransportState aState, meldaTo.ILog aLog)
            : base(aSource, aState, aLog)
        { }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Creation uses the base's cancellation token. The asserts check that the callback
            // never runs after disposal or twice for one subscription.
            iSource.Device.Create<IProxySdp>(sdp =>
            {
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iProxySdp == null, "iProxySdp != null in callback");

                iProxySdp = sdp;
                iWatcherShuffle = iProxySdp.Shuffle.CreateWatcher(state =>
                {
                    iState.Shuffle.Update(state);
                });
                iWatcherRepeat = iProxySdp.Repeat.CreateWatcher(state =>
                {
                    iState.Repeat.Update(state);
                });
                iWatcherTransportState = iProxySdp.TransportState.CreateWatcher(state =>
                {
                    iState.TransportState.Update(state);
                });
                // Capability flags are published only after all three watchers are attached, so
                // observers see next, previous and play mode enabled together.
                iState.CanNext.Update(true);
                iState.CanPrev.Update(true);
                iState.HasPlayMode.Update(true);
                iState.HasTransportControl.Update(true);
            }, cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // The null check covers unsubscribing before the proxy arrived. Watchers are disposed
            // before the proxy they watch, and clearing the field lets a later Subscribe pass its
            // assert.
            if (iProxySdp != null)
            {
                iWatcherShuffle.Dispose();
                iWatcherRepeat.Dispose();
                iWatcherTransportState.Dispose();
                iProxySdp.Dispose();
                iProxySdp = null;
            }
        }

        public override void Play()
        {
            iProxySdp.Play();
        }
        public override void Pause()
        {
            iProxySdp.Pause();
        }
        public override void Stop()
        {
            iProxySdp.Stop();
        }
        public override void Previous()
        {
            iProxySdp.Previous();
        }
        public override void Next()
        {
            iProxySdp.Next();
        }
        public override void Seek(uint aSeconds)
        {
            // An absolute seek takes whole seconds from the start of the track. SeekRelative takes
            // a signed offset.
            iProxySdp.SeekSecondAbsolute(aSeconds);
        }
        public override void SeekRelative(int aSeconds)
        {
            iProxySdp.SeekSecondRelative(aSeconds);
        }
        public override void SetRepeat(bool aValue)
        {
            iProxySdp.SetRepeat(aValue);
        }
        public override void SetShuffle(bool aValue)
        {
            iProxySdp.SetShuffle(aValue);
        }
    }
}
