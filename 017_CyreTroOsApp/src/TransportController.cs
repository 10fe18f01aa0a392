/*
 * Keeps a shared watchable transport state in step with whichever source or group is currently
 * selected, and turns transport commands into calls on that source. The abstract base holds the
 * state, the log and a cancellation source, and leaves each command to a subclass. The
 * source-based subclass subscribes from its constructor: it asks the device for an IProxyInfo and
 * then watches its details to set CanPause and CanSeek. Dispose leads to Unsubscribe, which
 * cancels the token, resets every state flag and releases the proxy. The factory chooses a
 * subclass from the source's type string or the group's transport flag.
 */
using System;
using System.Threading;


namespace CyreTro.Os.App
{
    internal abstract class TransportController : ITransportController, IDisposable
    {
        /// <summary>
        /// Set only at the end of Dispose; the proxy callback reads it to catch delivery after
        /// disposal.
        /// </summary>
        protected bool iDisposed;
        protected readonly IWatchableTransportState iState;

        protected readonly meldaTo.ILog iLog;
        /// <summary>
        /// Made in Subscribe and cancelled, disposed and nulled in Unsubscribe, so Subscribe and
        /// Unsubscribe must alternate; its token goes with the proxy request.
        /// </summary>
        protected CancellationTokenSource cancellationTokenSource;

        public abstract void Play();

        public abstract void Pause();

        public abstract void Stop();

        public abstract void Previous();

        public abstract void Next();

        public abstract void Seek(uint aSeconds);

        public abstract void SeekRelative(int aSeconds);

        public abstract void SetRepeat(bool aValue);

        public abstract void SetShuffle(bool aValue);

        public TransportController(IWatchableTransportState aState, meldaTo.ILog aLog)
        {
            iState = aState;
            iLog = aLog;
        }

        /// <summary>
        /// Unsubscribe runs before the flag is set, so the state is reset while the object still
        /// counts as live.
        /// </summary>
        public virtual void Dispose()
        {
            Do.Assert(!iDisposed);
            Unsubscribe();
            iDisposed = true;
        }

        protected virtual void Subscribe()
        {
            Do.Assert(cancellationTokenSource == null);
            cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Clears all capability flags to false and sets TransportState to "Stopped", so the shared
        /// state keeps nothing from the controller being torn down.
        /// </summary>
        void CloseState()
        {
            iState.Repeat.Update(false);
            iState.Shuffle.Update(false);
            iState.CanPause.Update(false);
            iState.CanSeek.Update(false);
            iState.CanNext.Update(false);
            // Previous is cleared along with the other controls, so no previous flag is left as
            // it was.
            iState.CanPrev.Update(false);
            iState.HasPlayMode.Update(false);
            iState.HasTransportControl.Update(false);
            iState.TransportState.Update("Stopped");
        }

        protected virtual void Unsubscribe()
        {
            // The null-conditional calls let Unsubscribe run even when Subscribe never ran or
            // Unsubscribe already ran.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
            CloseState();
        }
    }

    internal abstract class TransportControllerSource : TransportController
    {
        private IProxyInfo iProxyInfo;
        protected readonly ITopologySource iSource;

        private IDisposable iInfoDetailsWatcher;

        internal TransportControllerSource(ITopologySource aSource, IWatchableTransportState aState, meldaTo.ILog aLog) : base(aState, aLog)
        {
            iSource = aSource;
            // Subscribe is virtual, so an override in a further subclass runs here, before that
            // subclass's own constructor body.
            Subscribe();
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // The callback may arrive after the constructor returns; the token passed is the one
            // Unsubscribe cancels.
            iSource.Device.Create<IProxyInfo>(info =>
            {
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iProxyInfo == null, "iProxyInfo != null in callback");

                iProxyInfo = info;

                // Runs on each details change: with Duration 0 both flags become false, and with
                // Duration 240 both become true.
                iInfoDetailsWatcher = iProxyInfo.Details.CreateWatcher(state =>
                {
                    //if duration is 0, we can't seek
                    iState.CanPause.Update(state.Duration != 0);
                    iState.CanSeek.Update(state.Duration != 0);
                });

            }, cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            // If the proxy callback never fired, iProxyInfo is still null and there is no watcher
            // or proxy to release.
            base.Unsubscribe();
            if (iProxyInfo != null)
            {
                iInfoDetailsWatcher.Dispose();
                iProxyInfo.Dispose();
                iProxyInfo = null;
            }
        }
    }

    internal static class TransportControllerFactory
    {
        internal static ITransportController Create(ITopologySource aSource, IWatchableTransportState aTransportState, meldaTo.ILog aLog)
        {
            // Comparisons are exact and case-sensitive; any other type, including null, falls
            // through to TransportControllerEmpty.
            if (aSource.Type == "Playlist")
            {
                return new TransportControllerPlaylist(aSource, aTransportState, aLog);
            }
            else if (aSource.Type == "Radio")
            {
                return new TransportControllerRadio(aSource, aTransportState, aLog);
            }
            else if (aSource.Type == "Receiver")
            {
                return new TransportControllerReceiver(aSource, aTransportState, aLog);
            }
            else if (aSource.Type == "Disc")
            {
                return new TransportControllerDisc(aSource, aTransportState, aLog);
            }

            return new TransportControllerEmpty(aTransportState, aLog);
        }

        internal static ITransportController Create(ITopologyGroup aGroup, IWatchableTransportState aState, meldaTo.ILog aLog)
        {
            Do.Assert(CanCreateGroup(aGroup));

            return new TransportControllerTransportService(aGroup, aState, aLog);
        }

        internal static bool CanCreateGroup(ITopologyGroup aGroup)
        {
            // A group qualifies only when HasTransport is true; the group overload of Create
            // expects callers to check this first.
            return aGroup.HasTransport;
        }
    }
}
