/*
 * Sorts the room's sources into five watchable lists and enables the watcher while any visible
 * external source exists. Each source change, on opening or after, recomputes every list from the
 * full source list and keeps the room's order. Going inactive publishes empty lists. The
 * properties hand out the watchables under the dispose lock, and Dispose releases them after the
 * base class.
 */
using System.Collections.Generic;
using System.Linq;

using meldaTo;

namespace CyreTro.Os.App
{
    /// <summary>
    /// This class watches the Room's external sources (inputs such as analog, digital and HDMI),
    /// split into visible configured and unconfigured ones and the invisible ones.
    /// </summary>
    public class StandardRoomWatcherExternal : StandardRoomWatcher, IStandardRoomWatcherExternal
    {
        public StandardRoomWatcherExternal(IStandardRoom aRoom, ILog aLog)
            : base(aRoom, aLog)
        {
            iInvisible = new Watchable<IEnumerable<ITopologySource>>(iNetwork, "Invisible", Enumerable.Empty<ITopologySource>());
            iConfigured = new Watchable<IEnumerable<ITopologySource>>(iNetwork, "Configured", Enumerable.Empty<ITopologySource>());
            iUnconfigured = new Watchable<IEnumerable<ITopologySource>>(iNetwork, "Unconfigured", Enumerable.Empty<ITopologySource>());
            iConfiguredFollowedByUnconfigured = new Watchable<IEnumerable<ITopologySource>>(iNetwork, "ConfiguredFollowedByUnconfigured", Enumerable.Empty<ITopologySource>());
            iInvisibleExternalSources = new Watchable<IEnumerable<ITopologySource>>(iNetwork, "InvisibleExternalSources", Enumerable.Empty<ITopologySource>());

            // Registered last, so the five watchables exist before any source evaluation can
            // update them.
            iSources.AddWatcher(this);
        }

        public override void Dispose(bool aDisposing)
        {
            // Base disposal runs first, then the watchables this class created.
            base.Dispose(aDisposing);

            if (aDisposing)
            {
                iInvisible.Dispose();
                iConfigured.Dispose();
                iUnconfigured.Dispose();
                iConfiguredFollowedByUnconfigured.Dispose();
                iInvisibleExternalSources.Dispose();
            }
        }

        /// <summary>
        /// Each getter returns the same watchable, holding the dispose lock only while it is handed
        /// out.
        /// </summary>
        public IWatchable<IEnumerable<ITopologySource>> Invisible => Locked(iInvisible);
        public IWatchable<IEnumerable<ITopologySource>> Configured => Locked(iConfigured);
        public IWatchable<IEnumerable<ITopologySource>> Unconfigured => Locked(iUnconfigured);
        public IWatchable<IEnumerable<ITopologySource>> ConfiguredFollowedByUnconfigured => Locked(iConfiguredFollowedByUnconfigured);
        public IWatchable<IEnumerable<ITopologySource>> InvisibleExternalSources => Locked(iInvisibleExternalSources);

        protected override void EvaluateEnabledOpen(IEnumerable<ITopologySource> aValue)
        {
            EvaluateEnabled(aValue);
        }

        protected override void EvaluateEnabledUpdate(IEnumerable<ITopologySource> aValue, IEnumerable<ITopologySource> aPrevious)
        {
            // The previous list is ignored, because every update rebuilds all lists from the new
            // value.
            EvaluateEnabled(aValue);
        }

        /// <summary>
        /// Nothing to release: this watcher holds no proxy; the lists are emptied.
        /// </summary>
        protected override void OnSetInactive()
        {
            // Empty lists are published, but Enabled is left as it was.
            UpdateLists(Enumerable.Empty<ITopologySource>());
        }

        /// <summary>
        /// Sources keep the room's order within each list; enabled while any visible external
        /// source exists.
        /// </summary>
        private void EvaluateEnabled(IEnumerable<ITopologySource> aValue)
        {
            SetEnabled(UpdateLists(aValue));
            SetActive();
        }

        private bool UpdateLists(IEnumerable<ITopologySource> aValue)
        {
            // With visible external A configured, visible external B unconfigured, invisible
            // external C and visible non-external D, the lists are: Invisible [C],
            // InvisibleExternalSources [C], Configured [A], Unconfigured [B] and
            // ConfiguredFollowedByUnconfigured [A, B]. The result is true. Invisible also takes
            // invisible sources that are not external, and visible non-external sources appear in
            // no list.
            var invisible = aValue.Where(s => !s.Visible).ToList();
            var external = aValue.Where(s => s.Visible && s.IsExternal()).ToList();
            var configured = external.Where(s => s.IsConfigured()).ToList();
            var unconfigured = external.Where(s => !s.IsConfigured()).ToList();

            iInvisible.Update(invisible);
            iInvisibleExternalSources.Update(invisible.Where(s => s.IsExternal()).ToList());
            iConfigured.Update(configured);
            iUnconfigured.Update(unconfigured);
            iConfiguredFollowedByUnconfigured.Update(configured.Concat(unconfigured).ToList());
            // Only visible external sources count toward enabling, so a room with only invisible
            // inputs is disabled.
            return external.Count > 0;
        }

        private IWatchable<IEnumerable<ITopologySource>> Locked(Watchable<IEnumerable<ITopologySource>> aWatchable)
        {
            using (iDisposeHandler.Lock())
            {
                return aWatchable;
            }
        }

        private readonly Watchable<IEnumerable<ITopologySource>> iInvisible;
        private readonly Watchable<IEnumerable<ITopologySource>> iConfigured;
        private readonly Watchable<IEnumerable<ITopologySource>> iUnconfigured;
        private readonly Watchable<IEnumerable<ITopologySource>> iConfiguredFollowedByUnconfigured;
        private readonly Watchable<IEnumerable<ITopologySource>> iInvisibleExternalSources;
    }
}
