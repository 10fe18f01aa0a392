/*
 * Logs each action dispatched through the store, with a running sequence number and its type name,
 * until disposed.
 */
using System;

namespace bravarex.Core.Support.Store
{
    internal class StoreDiagnostics : IDisposable
    {
        private readonly IDisposable storeSubscription;
        /// <summary>
        /// Incremented before logging, so the first action is logged as 1.
        /// </summary>
        private ulong actionCount;

        public StoreDiagnostics(Redux.IStore<AppState> store, meldaTo.ILog log)
        {
            this.actionCount = 0;
            this.storeSubscription = store.WhenActionDispatched.Subscribe(action =>
            {
                this.actionCount++;
                log.Write("Action: {0} => {1}", this.actionCount, action.GetType().Name);
            });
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
                // Ends the subscription, after which no more actions are logged.
                this.storeSubscription.Dispose();
            }
        }
    }
}
