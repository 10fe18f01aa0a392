/*
 * Drives a radio source through a radio proxy created for the source's device. Only the transport
 * state is mirrored from the proxy. Next, previous and play mode are marked unavailable, and the
 * matching commands throw NotSupportedException. Play, pause, stop and both seeks are forwarded to
 * the proxy.
 */
using System;

namespace CyreTro.Os.App
{
    internal class TransportControllerRadio : TransportControllerSource
    {
        private IProxyRadio iProxyRadio;
        private IDisposable iWatcherTransportState;

        public TransportControllerRadio(ITopologySource aSource, IWatchableTransportState aState, meldaTo.ILog aLog)
            : base(aSource, aState, aLog)
        { }

        protected override void Subscribe()
        {
            base.Subscribe();
            // The asserts require that the callback runs on a live controller holding no proxy
            // yet.
            iSource.Device.Create<IProxyRadio>(radio =>
            {
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iProxyRadio == null, "iProxyRadio != null in callback");

                iProxyRadio = radio;
                iWatcherTransportState = iProxyRadio.TransportState.CreateWatcher(state =>
                {
                    iState.TransportState.Update(state);
                });
                // These false flags line up with the throwing Previous, Next, SetRepeat and
                // SetShuffle overrides below.
                iState.CanNext.Update(false);
                iState.CanPrev.Update(false);
                iState.HasPlayMode.Update(false);
                iState.HasTransportControl.Update(true);
            }, cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // Skipped when the proxy never arrived. The watcher is disposed before its proxy, and
            // the field is cleared for the next Subscribe.
            if (iProxyRadio != null)
            {
                iWatcherTransportState.Dispose();
                iProxyRadio.Dispose();
                iProxyRadio = null;
            }
        }

        public override void Play()
        {
            iProxyRadio.Play();
        }
        public override void Pause()
        {
            iProxyRadio.Pause();
        }
        public override void Stop()
        {
            iProxyRadio.Stop();
        }
        /// <summary>
        /// This throws, consistent with CanPrev being published as false.
        /// </summary>
        public override void Previous()
        {
            throw new NotSupportedException();
        }
        public override void Next()
        {
            throw new NotSupportedException();
        }
        public override void Seek(uint aSeconds)
        {
            iProxyRadio.SeekSecondAbsolute(aSeconds);
        }
        public override void SeekRelative(int aSeconds)
        {
            iProxyRadio.SeekSecondRelative(aSeconds);
        }
        /// <summary>
        /// Repeat and shuffle throw, consistent with HasPlayMode being false.
        /// </summary>
        public override void SetRepeat(bool aValue)
        {
            throw new NotSupportedException();
        }
        public override void SetShuffle(bool aValue)
        {
            throw new NotSupportedException();
        }
    }
}
