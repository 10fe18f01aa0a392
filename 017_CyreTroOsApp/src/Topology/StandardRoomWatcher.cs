using System;
using System.Collections.Generic;

using meldaTo;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Base of the per-room watchers: watches the room's sources on the network thread and lets the
    /// subclass decide from them whether it is enabled. Active turns true once the subclass has
    /// evaluated the sources, and false again when the sources close.
    /// </summary>
    public abstract class StandardRoomWatcher : IWatcher<IEnumerable<ITopologySource>>, IDisposable
    {
        protected readonly ITopologyNetwork iNetwork;
        protected readonly IWatchable<IEnumerable<ITopologySource>> iSources;
        protected readonly DisposeHandler iDisposeHandler;
        protected readonly ILog iLog;

        private readonly Watchable<bool> iActive;
        private readonly Watchable<bool> iEnabled;

        /// <summary>
        /// The subclass adds itself to iSources once its own fields are set.
        /// </summary>
        protected StandardRoomWatcher(IStandardRoom aRoom, ILog aLog)
        {
            Room = aRoom;
            iLog = aLog;
            iNetwork = aRoom.Network;
            iSources = aRoom.Sources;
            iDisposeHandler = new DisposeHandler();
            iActive = new Watchable<bool>(iNetwork, "Active", false);
            iEnabled = new Watchable<bool>(iNetwork, "Enabled", false);
        }

        public IStandardRoom Room { get; }

        public IWatchable<bool> Active
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iActive;
                }
            }
        }

        public IWatchable<bool> Enabled
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iEnabled;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Removing the watcher closes the sources, so OnSetInactive runs before the handler is
        /// disposed; subclasses release their own state after calling this.
        /// </summary>
        public virtual void Dispose(bool aDisposing)
        {
            if (aDisposing)
            {
                iNetwork.Execute(() => iSources.RemoveWatcher(this));
                iDisposeHandler.Dispose();
                iActive.Dispose();
                iEnabled.Dispose();
            }
        }

        protected abstract void EvaluateEnabledOpen(IEnumerable<ITopologySource> aValue);

        protected abstract void EvaluateEnabledUpdate(IEnumerable<ITopologySource> aValue, IEnumerable<ITopologySource> aPrevious);

        /// <summary>
        /// Called when the sources close: the subclass releases what it created for them.
        /// </summary>
        protected abstract void OnSetInactive();

        protected void SetEnabled(bool aValue)
        {
            iEnabled.Update(aValue);
        }

        protected void SetActive()
        {
            iActive.Update(true);
        }

        private void SetInactive()
        {
            iEnabled.Update(false);
            iActive.Update(false);
            OnSetInactive();
        }

        // IWatcher<IEnumerable<ITopologySource>>

        public void ItemOpen(string aId, IEnumerable<ITopologySource> aValue)
        {
            EvaluateEnabledOpen(aValue);
        }

        public void ItemUpdate(string aId, IEnumerable<ITopologySource> aValue, IEnumerable<ITopologySource> aPrevious)
        {
            EvaluateEnabledUpdate(aValue, aPrevious);
        }

        public void ItemClose(string aId, IEnumerable<ITopologySource> aValue)
        {
            SetInactive();
        }
    }
}
