/*
 * Drives a receiver source, which supports only play and stop through a receiver proxy created for
 * the source's device. The proxy's transport state is mirrored into the shared state. Pause, seek,
 * next, previous and play mode are all published as unavailable, and those commands throw
 * NotSupportedException. Unsubscribe releases the watcher and proxy once they exist.
 */
using System;

namespace CyreTro.Os.App
{
    internal class TransportControllerReceiver : TransportControllerSource
    {
        private IProxyReceiver iProxyReceiver;
        private IDisposable IWatcherTransportState;

        public TransportControllerReceiver(ITopologySource aSource, IWatchableTransportState aState, meldaTo.ILog aLog)
            : base(aSource, aState, aLog)
        { }

        protected override void Subscribe()
        {
            base.Subscribe();
            iSource.Device.Create<IProxyReceiver>(receiver =>
            {
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iProxyReceiver == null, "iProxyReceiver != null in callback");

                iProxyReceiver = receiver;
                IWatcherTransportState = iProxyReceiver.TransportState.CreateWatcher(state =>
                {
                    iState.TransportState.Update(state);
                });
                // Unlike the other source controllers, this one also turns off CanPause and
                // CanSeek, matching the throwing Pause, Seek and SeekRelative overrides.
                iState.CanPause.Update(false);
                iState.CanSeek.Update(false);
                iState.CanNext.Update(false);
                iState.CanPrev.Update(false);
                iState.HasPlayMode.Update(false);
                iState.HasTransportControl.Update(true);
            }, cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // Skipped when creation never completed. The watcher goes first, then the proxy, and
            // the field is cleared so the next Subscribe's assert holds.
            if (iProxyReceiver != null)
            {
                IWatcherTransportState.Dispose();
                iProxyReceiver.Dispose();
                iProxyReceiver = null;
            }
        }

        public override void Play()
        {
            iProxyReceiver.Play();
        }
        /// <summary>
        /// This throws, consistent with CanPause being published as false.
        /// </summary>
        public override void Pause()
        {
            throw new NotSupportedException();
        }
        public override void Stop()
        {
            iProxyReceiver.Stop();
        }
        public override void Previous()
        {
            throw new NotSupportedException();
        }
        public override void Next()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Both seek forms throw, consistent with CanSeek being false.
        /// </summary>
        public override void Seek(uint aSeconds)
        {
            throw new NotSupportedException();
        }
        public override void SeekRelative(int aSeconds)
        {
            throw new NotSupportedException();
        }
        public override void SetShuffle(bool aValue)
        {
            throw new NotSupportedException();
        }
        public override void SetRepeat(bool aValue)
        {
            throw new NotSupportedException();
        }
    }
}
