/*
 * Groups and ungroups a receiver room's zone with other rooms, doing all work on a watchable
 * thread. GroupWith finds the room's first receiver source, creates a proxy receiver on its device
 * and then a proxy sender from the sender room, selects the source and plays the sender's metadata
 * on the receiver; UnGroup disconnects such a receiver. Disposing cancels a shared token. That
 * cancellation drops actions not yet run, is passed to pending proxy creation, and disposes any
 * receiver still waiting for its sender.
 */
using System;
using System.Threading;

namespace CyreTro.Os.App
{
    internal class ZoneGroupingHelper : IDisposable
    {
        private readonly IWatchableThread thread;
        private readonly IStandardRoom receiverRoom;
        private readonly meldaTo.ILog log;
        private readonly CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Cached because CancellationTokenSource.Token throws ObjectDisposedException after
        /// Dispose, while scheduled actions may still read it afterwards.
        /// </summary>
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Set in Dispose before cancelling; the proxy callbacks check it.
        /// </summary>
        private Boolean disposed;

        public ZoneGroupingHelper(IWatchableThread thread, IStandardRoom receiverRoom, meldaTo.ILog log)
        {
            this.log = log;
            this.thread = thread;
            this.receiverRoom = receiverRoom;
            this.cancellationTokenSource = new CancellationTokenSource();
            this.cancellationToken = cancellationTokenSource.Token;
        }

        public void GroupWith(IStandardRoom senderRoom)
        {
            this.thread.Schedule(() =>
            {
                // Work scheduled before disposal but run after it is dropped.
                if (this.cancellationToken.IsCancellationRequested)
                    return;

                // Static zones are left alone and only logged; only a non-static receiver is
                // changed.
                if (!this.receiverRoom.ZoneReceiver.Value.IsStatic)
                {
                    foreach (var source in this.receiverRoom.Sources.Value)
                    {
                        if (source.IsReceiverSource())
                        {
                            // Only the first source reporting IsReceiverSource is used; the break
                            // after Create stops the search.
                            source.Device.Create<IProxyReceiver>(receiver =>
                            {
                                Do.Assert(senderRoom.ZoneSender.Value.Sender != null, "aRoom.ZoneSender.Value.Sender == null");
                                Do.Assert(!this.disposed, "disposed in receiver callback");
                                IDisposable registration = null;
                                // If the helper is disposed while the sender proxy is still being
                                // created, this registration disposes the receiver. The variable
                                // is declared first so the callback can dispose its own
                                // registration. It is nulled so the sender callback's assert can
                                // tell whether it is still live.
                                registration = this.cancellationToken.Register(() =>
                                {
                                    receiver.Dispose();
                                    registration.Dispose();
                                    registration = null;
                                });
                                senderRoom.ZoneSender.Value.Sender.Create<IProxySender>(sender =>
                                {
                                    Do.Assert(!this.disposed, "disposed in sender callback");
                                    Do.Assert(receiver != null, "receiver was null in sender callback");
                                    Do.Assert(registration != null, "cancellation token registration was null in sender callback");
                                    // Selects the receiver source and then plays the sender's
                                    // current metadata on the receiver. Both proxies and the
                                    // registration are released afterwards, since the cancellation
                                    // cleanup is no longer needed.
                                    source.Select();
                                    receiver.Play(sender.Metadata.Value);
                                    receiver.Dispose();
                                    sender.Dispose();
                                    registration.Dispose();
                                    registration = null;
                                }, this.cancellationToken);
                            }, this.cancellationToken);
                            break;
                        }
                    }
                }
                else
                {
                    log.Write("Attempted to group a static zone.  Ignoring");
                }
            });
        }

        public void UnGroup()
        {
            this.thread.Schedule(() =>
            {
                if (this.cancellationToken.IsCancellationRequested)
                    return;

                if (!this.receiverRoom.ZoneReceiver.Value.IsStatic)
                {
                    foreach (var source in this.receiverRoom.Sources.Value)
                    {
                        if (source.IsReceiverSource())
                        {
                            source.Device.Create<IProxyReceiver>(receiver =>
                            {
                                // After disposal the receiver is not disconnected, but it is
                                // always disposed.
                                if (!this.disposed)
                                {
                                    receiver.Disconnect();
                                }
                                receiver.Dispose();
                            }, this.cancellationToken);
                            break;
                        }
                    }
                }
                else
                {
                    log.Write("Attempted to ungroup a static zone.  Ignoring");
                }
            });
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // disposed is set before Cancel so callbacks triggered by the cancellation already
                // see it.
                this.disposed = true;
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
