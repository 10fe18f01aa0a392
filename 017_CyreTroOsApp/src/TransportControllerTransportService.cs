/*
 * Adapts a group's transport proxy to the room's transport state. Subscribe asks the group's
 * device for the proxy. When the proxy arrives, it copies each of the proxy's watchables into the
 * matching IWatchableTransportState entry and then marks the room as having transport control.
 * Unsubscribe releases those watchers and the proxy. Commands are forwarded straight to the proxy,
 * so they rely on it having arrived.
 */
using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Drives a group that offers the transport service and mirrors its state; skipping, seeking,
    /// pausing, repeat and shuffle follow the service's own capability flags.
    /// </summary>
    internal class TransportControllerTransportService : TransportController
    {
        private readonly ITopologyGroup iGroup;
        private IProxyTransport iProxyTransport;
        /// <summary>
        /// Each watcher handle is set only once the proxy arrives; a non-null iProxyTransport is
        /// what tells Unsubscribe they exist.
        /// </summary>
        private IDisposable iWatcherTransportState;
        private IDisposable iWatcherShuffle;
        private IDisposable iWatcherRepeat;
        private IDisposable iWatcherCanPause;
        private IDisposable iWatcherCanSeek;
        private IDisposable iWatcherCanSkipNext;
        private IDisposable iWatcherCanSkipPrevious;
        private IDisposable iWatcherCanShuffle;
        private IDisposable iWatcherCanRepeat;

        public TransportControllerTransportService(ITopologyGroup aGroup, IWatchableTransportState aState, meldaTo.ILog aLog)
            : base(aState, aLog)
        {
            iGroup = aGroup;
            // Called after iGroup is set, because the overridden Subscribe reads it.
            Subscribe();
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // The proxy arrives through this callback, and the base's cancellation token is passed
            // along with the request.
            iGroup.Device.Create<IProxyTransport>(transport =>
            {
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iProxyTransport == null, "iProxyTransport != null in callback");

                iProxyTransport = transport;
                iWatcherTransportState = transport.TransportState.CreateWatcher(state => iState.TransportState.Update(state));
                iWatcherShuffle = transport.Shuffle.CreateWatcher(state => iState.Shuffle.Update(state));
                iWatcherRepeat = transport.Repeat.CreateWatcher(state => iState.Repeat.Update(state));
                iWatcherCanPause = transport.CanPause.CreateWatcher(state => iState.CanPause.Update(state));
                iWatcherCanSeek = transport.CanSeek.CreateWatcher(state => iState.CanSeek.Update(state));
                // The service's skip flags map onto CanNext and CanPrev.
                iWatcherCanSkipNext = transport.CanSkipNext.CreateWatcher(state => iState.CanNext.Update(state));
                iWatcherCanSkipPrevious = transport.CanSkipPrevious.CreateWatcher(state => iState.CanPrev.Update(state));
                // Play mode (repeat and shuffle) is offered when the service can do either.
                iWatcherCanShuffle = transport.CanShuffle.CreateWatcher(state => iState.HasPlayMode.Update(state || transport.CanRepeat.Value));
                // Each of the two watchers combines its new value with the other flag's current
                // Value, so HasPlayMode follows whichever flag changes; for example, CanShuffle
                // false with CanRepeat true gives true.
                iWatcherCanRepeat = transport.CanRepeat.CreateWatcher(state => iState.HasPlayMode.Update(state || transport.CanShuffle.Value));
                // Set last, once every watcher is in place.
                iState.HasTransportControl.Update(true);
            }, cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // If the proxy never arrived, none of the watchers were created and there is nothing
            // to release.
            if (iProxyTransport != null)
            {
                iWatcherTransportState.Dispose();
                iWatcherShuffle.Dispose();
                iWatcherRepeat.Dispose();
                iWatcherCanPause.Dispose();
                iWatcherCanSeek.Dispose();
                iWatcherCanSkipNext.Dispose();
                iWatcherCanSkipPrevious.Dispose();
                iWatcherCanShuffle.Dispose();
                iWatcherCanRepeat.Dispose();
                // Disposed after its watchers and then cleared, so the null check in a later
                // Subscribe callback holds.
                iProxyTransport.Dispose();
                iProxyTransport = null;
            }
        }

        public override void Play()
        {
            iProxyTransport.Play();
        }
        public override void Pause()
        {
            iProxyTransport.Pause();
        }
        public override void Stop()
        {
            iProxyTransport.Stop();
        }
        public override void Previous()
        {
            iProxyTransport.SkipPrevious();
        }
        public override void Next()
        {
            iProxyTransport.SkipNext();
        }
        public override void Seek(uint aSeconds)
        {
            // Seeks within the stream the service reports at the moment of the call, read from
            // StreamId.
            iProxyTransport.SeekSecondAbsolute(iProxyTransport.StreamId.Value, aSeconds);
        }
        public override void SeekRelative(int aSeconds)
        {
            // The offset is signed, so a negative value seeks backwards within the same stream.
            iProxyTransport.SeekSecondRelative(iProxyTransport.StreamId.Value, aSeconds);
        }
        public override void SetRepeat(bool aValue)
        {
            iProxyTransport.SetRepeat(aValue);
        }
        public override void SetShuffle(bool aValue)
        {
            iProxyTransport.SetShuffle(aValue);
        }
    }
}
