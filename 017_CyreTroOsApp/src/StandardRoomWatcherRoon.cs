/*
 * Follows the room's Roon source without any proxy. On open and on every change it takes the first
 * visible Roon source in list order and sets enabled from whether one exists. It publishes that
 * source and its name, or a TopologySourceNull and "Roon" when there is none, and then marks the
 * watcher active.
 */
using System.Collections.Generic;
using System.Linq;

using meldaTo;


namespace CyreTro.Os.App
{
    /// <summary>
    /// This class watches everything in the Room that's related to Roon.
    /// </summary>
    public class StandardRoomWatcherRoon : StandardRoomWatcher, IDisposableStandardRoomWatcherRoon
    {
        private const string kDefaultName = "Roon";

        public StandardRoomWatcherRoon(IStandardRoom aRoom, ILog aLog)
            : base(aRoom, aLog)
        {
            iName = new Watchable<string>(iNetwork, "Name", kDefaultName);
            // Starting with a TopologySourceNull means Source never holds null, before or after a
            // Roon source is seen.
            iWatchableSource = new Watchable<ITopologySource>(aRoom.Network, "roon-source", new TopologySourceNull());
            iSources.AddWatcher(this);
        }

        public override void Dispose(bool aDisposing)
        {
            base.Dispose(aDisposing);

            if (aDisposing)
            {
                iWatchableSource.Dispose();
                iName.Dispose();
            }
        }

        public IWatchable<ITopologySource> Source
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iWatchableSource;
                }
            }
        }

        public IWatchable<string> Name
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iName;
                }
            }
        }

        protected override void EvaluateEnabledOpen(IEnumerable<ITopologySource> aValue)
        {
            SetEnabled(false);
            EvaluateEnabled(aValue);
        }

        protected override void EvaluateEnabledUpdate(IEnumerable<ITopologySource> aValue, IEnumerable<ITopologySource> aPrevious)
        {
            SetEnabled(false);
            // No proxy is held, so an update needs no cleanup before re-evaluating, unlike the
            // radio and pins watchers.
            EvaluateEnabled(aValue);
        }

        /// <summary>
        /// Nothing is held per source, so going inactive has nothing to release.
        /// </summary>
        protected override void OnSetInactive()
        {
        }

        private void EvaluateEnabled(IEnumerable<ITopologySource> aValue)
        {
            // The first match in enumeration order wins; unlike radio and pins, candidates are not
            // sorted by Name.
            ITopologySource source = aValue.FirstOrDefault(s => s.Visible && s.IsRoonSource());

            // Enabled is set before the watchables change, and SetActive follows the updates in
            // both branches.
            SetEnabled(source != null);

            if (source != null)
            {
                iWatchableSource.Update(source);
                iName.Update(source.Name);
            }
            else
            {
                iWatchableSource.Update(new TopologySourceNull());
                iName.Update(kDefaultName);
            }

            SetActive();
        }

        private readonly Watchable<ITopologySource> iWatchableSource;
        private readonly Watchable<string> iName;
    }
}
