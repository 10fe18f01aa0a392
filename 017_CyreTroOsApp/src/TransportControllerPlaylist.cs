/*
 * Drives a playlist source by forwarding every transport command to a playlist proxy created for
 * the source's device. Subscribe requests the proxy asynchronously; when it arrives, its transport
 * state, shuffle and repeat are mirrored into the shared state, and next, previous, play mode and
 * transport control are enabled. Unsubscribe disposes the watchers and then the proxy, and does
 * nothing to them if creation never completed.
 */
using System;

namespace CyreTro.Os.App
{
    internal class TransportControllerPlaylist : TransportControllerSource
    {
        private IProxyPlaylist iProxyPlaylist;
        private IDisposable iWatcherTransportState;
        private IDisposable iWatcherShuffle;
        private IDisposable iWatcherRepeat;

        public TransportControllerPlaylist(ITopologySource aSource, IWatchableTransportState aState, meldaTo.ILog aLog)
            : base(aSource, aState, aLog)
        { }

        protected override void Subscribe()
        {
            base.Subscribe();
            // The proxy is delivered through a callback tied to the base's cancellation token. The
            // asserts require that the controller is not disposed and that no proxy is already
            // held.
            iSource.Device.Create<IProxyPlaylist>(playlist =>
            {
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iProxyPlaylist == null, "iProxyPlaylist != null in callback");

                iProxyPlaylist = playlist;
                iWatcherTransportState = iProxyPlaylist.TransportState.CreateWatcher(state =>
                {
                    iState.TransportState.Update(state);
                });
                iWatcherShuffle = iProxyPlaylist.Shuffle.CreateWatcher(state =>
                {
                    iState.Shuffle.Update(state);
                });
                iWatcherRepeat = iProxyPlaylist.Repeat.CreateWatcher(state =>
                {
                    iState.Repeat.Update(state);
                });
                // These flags are set only after the watchers exist, matching the full set of
                // commands this class forwards.
                iState.CanNext.Update(true);
                iState.CanPrev.Update(true);
                iState.HasPlayMode.Update(true);
                iState.HasTransportControl.Update(true);
            }, cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // The proxy is null when Unsubscribe runs before creation finished, so there is
            // nothing to release. Clearing the field keeps the assert in the next Subscribe valid.
            if (iProxyPlaylist != null)
            {
                iWatcherTransportState.Dispose();
                iWatcherShuffle.Dispose();
                iWatcherRepeat.Dispose();
                iProxyPlaylist.Dispose();
                iProxyPlaylist = null;
            }
        }

        public override void Play()
        {
            iProxyPlaylist.Play();
        }
        public override void Pause()
        {
            iProxyPlaylist.Pause();
        }
        public override void Stop()
        {
            iProxyPlaylist.Stop();
        }
        public override void Previous()
        {
            iProxyPlaylist.Previous();
        }
        public override void Next()
        {
            iProxyPlaylist.Next();
        }
        public override void Seek(uint aSeconds)
        {
            // Both seeks are in seconds: absolute from the track start, relative as a signed
            // offset.
            iProxyPlaylist.SeekSecondAbsolute(aSeconds);
        }
        public override void SeekRelative(int aSeconds)
        {
            iProxyPlaylist.SeekSecondRelative(aSeconds);
        }
        public override void SetRepeat(bool aValue)
        {
            iProxyPlaylist.SetRepeat(aValue);
        }
        public override void SetShuffle(bool aValue)
        {
            iProxyPlaylist.SetShuffle(aValue);
        }
    }
}
