/*
 * Turns a watchable zone sender into enabled and disabled callbacks by watching the sender and,
 * for whichever sender is current, that sender's CanAddListeners flag. Changes to the flag fire
 * the callbacks, which receive sender.Value and not the flag's own arguments. Watching starts in
 * the constructor and ends with Dispose.
 */
using System;

namespace CyreTro.Os.App
{
    internal class ZoneSenderEnabledWatcher : IWatcher<IZoneSender>, IWatcher<bool>, IDisposable
    {
        private IWatchable<IZoneSender> sender;
        private Action<IZoneSender> enabled;
        private Action<IZoneSender> disabled;

        public ZoneSenderEnabledWatcher(IWatchable<IZoneSender> sender, Action<IZoneSender> enabled, Action<IZoneSender> disabled)
        {
            this.sender = sender;
            this.enabled = enabled;
            this.disabled = disabled;

            sender.AddWatcher(this);
        }

        public void ItemOpen(string aId, IZoneSender aValue)
        {
            aValue.CanAddListeners.AddWatcher(this);
        }

        public void ItemUpdate(string aId, IZoneSender aValue, IZoneSender aPrevious)
        {
            // Moves the flag subscription from the old sender to the new one, so only the current
            // sender's flag drives the callbacks.
            aPrevious.CanAddListeners.RemoveWatcher(this);
            aValue.CanAddListeners.AddWatcher(this);
        }

        public void ItemClose(string aId, IZoneSender aValue)
        {
            aValue.CanAddListeners.RemoveWatcher(this);
        }

        public void ItemOpen(string aId, bool aValue)
        {
            if (aValue)
            {
                enabled(sender.Value);
            }
        }

        /// <summary>
        /// An update from true to true fires disabled and then enabled, while false to false fires
        /// nothing.
        /// </summary>
        public void ItemUpdate(string aId, bool aValue, bool aPrevious)
        {
            if (aPrevious)
            {
                disabled(sender.Value);
            }

            if (aValue)
            {
                enabled(sender.Value);
            }
        }

        public void ItemClose(string aId, bool aValue)
        {
            if (aValue)
            {
                disabled(sender.Value);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This detaches from the sender only and does not itself detach from the current
                // flag.
                sender.RemoveWatcher(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
