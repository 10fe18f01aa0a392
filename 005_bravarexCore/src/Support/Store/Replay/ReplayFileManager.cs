/*
 * Records each store state change as a replay entry. Only some entries carry a full copy of the
 * resulting state, at a fixed interval; the rest carry just the action. The subscription is made
 * in the constructor, so recording starts at once. Dispose ends it and flushes the writer.
 */
using MvvmCross;
using System;

namespace bravarex.Core.Support.Store.Replay
{
    internal class ReplayFileManager : IDisposable
    {
        /// <summary>
        /// With the default of 50, the 50th, 100th and 150th changes carry a state snapshot.
        /// </summary>
        private const uint kSpaceBetweenState = 50;

        private readonly uint spaceBetweenState;
        private readonly IReplayFileWriter writer;

        /// <summary>
        /// Counts changes since the last snapshot and resets to 0 each time one is attached.
        /// </summary>
        private uint actionCount;
        private IDisposable storeSubscription;


        public ReplayFileManager(
            Redux.IStore<AppState> store,
            IReplayFileWriter replayFileWriter,
            uint spaceBetweenState = kSpaceBetweenState
        )
        {
            this.writer = replayFileWriter;
            this.spaceBetweenState = spaceBetweenState;
            this.actionCount = 0;
            this.storeSubscription = store.WhenStateChanged.Subscribe(
                args =>
                {
                    try
                    {
                        this.actionCount++;
                        var entry = new ReplayEntry(args.Action);
                        // If spaceBetweenState is 0, this check is true on every change, so every
                        // entry gets a state.
                        if (this.actionCount >= this.spaceBetweenState)
                        {
                            this.actionCount = 0;
                            entry.SetResultingState(args.ResultingState);
                        }
                        this.writer.WriteEntry(entry);
                    }
                    catch (Exception e)
                    {
                        // The logger is resolved from the IoC container when a failure happens. A
                        // failing entry is logged and the subscription keeps running for later
                        // changes.
                        Mvx.IoCProvider.Resolve<meldaTo.ILog>().With("ReplayFileMiddleware", "StoreSubscription")
                            .Write("Subscription failed.", e);
                    }
                }
            );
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
                // Unsubscribing before the flush stops new entries from reaching the writer.
                this.storeSubscription?.Dispose();
                this.storeSubscription = null;
                this.writer.Flush();
            }
        }
    }
}
