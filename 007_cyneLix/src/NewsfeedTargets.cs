/*
 * Builds the tags a news feed can be targeted at from the devices in a house. HouseModelWatcher
 * follows the house's rooms, each RoomModelWatcher follows its room's groups, and each
 * GroupModelWatcher requests a product proxy from its group's device and passes the model name up.
 * NewsfeedTargets reduces each model to a product family with ProductFamilyParser and publishes
 * the defaults plus one "ProductFamily.<family>" tag per family through a watchable. Callbacks and
 * disposal are meant to run on the one watchable thread, which the watchers assert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Xen;

namespace cyneLix
{
    internal class GroupModelWatcher : IDisposable
    {
        private readonly IWatchableThread iWatchableThread;
        private bool iDisposed;

        public GroupModelWatcher(IWatchableThread aWatchableThread, ITopologyGroup aGroup, Action<string> aModelCallback)
        {
            iWatchableThread = aWatchableThread;
            Group = aGroup;
            // The proxy is disposed as soon as its model name is read, even after Dispose;
            // iDisposed only stops the model from being reported when the proxy arrives late.
            Group.Device.Create<IProxyProduct>(proxy =>
            {
                iWatchableThread.Assert();
                if (!iDisposed)
                {
                    aModelCallback(proxy.ModelName);
                }
                ((IDisposable)proxy).Dispose();
            }, default(CancellationToken));
        }

        public ITopologyGroup Group { get; private set; }

        /// <summary>
        /// Only sets the flag; the proxy request was made with a default token, so it stays in
        /// flight and its result is dropped on completion.
        /// </summary>
        public void Dispose()
        {
            iWatchableThread.Assert();
            iDisposed = true;
        }
    }

    internal class RoomModelWatcher : IDisposable
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly IDisposable iGroupsWatcher;
        private readonly IList<GroupModelWatcher> iGroupModelWatchers;

        public RoomModelWatcher(IWatchableThread aWatchableThread, IStandardRoom aRoom, Action<string> aModelCallback)
        {
            iWatchableThread = aWatchableThread;
            Room = aRoom;
            iGroupModelWatchers = new List<GroupModelWatcher>();
            iGroupsWatcher = Room.Groups.CreateWatcher<IEnumerable<ITopologyGroup>>(groups =>
            {
                // existing is a lazy query over the watcher list, so removedGroups and the added
                // groups are both turned into lists before the list is changed; e.g. watchers for
                // A and B with groups B and C adds C and removes A.
                IEnumerable<ITopologyGroup> existing = iGroupModelWatchers.Select(w => w.Group);
                List<ITopologyGroup> removedGroups = existing.Except(groups).ToList();
                foreach (ITopologyGroup added in groups.Except(existing).ToList())
                {
                    iGroupModelWatchers.Add(new GroupModelWatcher(iWatchableThread, added, aModelCallback));
                }
                foreach (ITopologyGroup removed in removedGroups)
                {
                    // Reference comparison finds the watcher made for this group object; removed
                    // came from the current watchers, so one is present.
                    GroupModelWatcher watcher = iGroupModelWatchers.Single(r => (object)r.Group == (object)removed);
                    watcher.Dispose();
                    iGroupModelWatchers.Remove(watcher);
                }
            });
        }

        public IStandardRoom Room { get; private set; }

        /// <summary>
        /// Child watchers are disposed before the group watcher stops, so no callback is left
        /// holding a live child.
        /// </summary>
        public void Dispose()
        {
            iWatchableThread.Assert();
            foreach (GroupModelWatcher watcher in iGroupModelWatchers)
            {
                watcher.Dispose();
            }
            iGroupModelWatchers.Clear();
            iGroupsWatcher.Dispose();
        }
    }

    internal class HouseModelWatcher : IDisposable
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly IDisposable iRoomsWatcher;
        private readonly IList<RoomModelWatcher> iRoomModelWatchers;

        public HouseModelWatcher(IWatchableThread aWatchableThread, IStandardHouse aHouse, Action<string> aModelCallback)
        {
            iWatchableThread = aWatchableThread;
            iRoomModelWatchers = new List<RoomModelWatcher>();
            // Same diff as in RoomModelWatcher but over rooms, so each new room starts its own
            // group watching.
            iRoomsWatcher = aHouse.RoomsAll.CreateWatcher<IStandardRoom>((IEnumerable<IStandardRoom> rooms) =>
            {
                IEnumerable<IStandardRoom> existing = iRoomModelWatchers.Select(w => w.Room);
                List<IStandardRoom> removedRooms = existing.Except(rooms).ToList();
                foreach (IStandardRoom added in rooms.Except(existing).ToList())
                {
                    iRoomModelWatchers.Add(new RoomModelWatcher(iWatchableThread, added, aModelCallback));
                }
                foreach (IStandardRoom removed in removedRooms)
                {
                    RoomModelWatcher watcher = iRoomModelWatchers.Single(r => (object)r.Room == (object)removed);
                    watcher.Dispose();
                    iRoomModelWatchers.Remove(watcher);
                }
            });
        }

        public void Dispose()
        {
            iWatchableThread.Assert();
            foreach (RoomModelWatcher watcher in iRoomModelWatchers)
            {
                watcher.Dispose();
            }
            iRoomModelWatchers.Clear();
            iRoomsWatcher.Dispose();
        }
    }

    internal class ProductFamilyParser
    {
        public const string kUnknown = "Unknown";
        private readonly ILog iLog;

        public ProductFamilyParser(ILog aLog)
        {
            iLog = aLog;
        }

        /// <summary>
        /// The family is the first space-separated word of the model, e.g. "Alpha 2" gives "Alpha";
        /// a null or blank model gives kUnknown, which is then recorded like any family.
        /// </summary>
        public string Parse(string aModel)
        {
            if (string.IsNullOrWhiteSpace(aModel))
            {
                return kUnknown;
            }
            // A model with a leading space yields an empty first word, which NewsfeedTargets
            // skips.
            string family = aModel.Split(new char[] { ' ' }).FirstOrDefault();
            iLog.Write("Discovered product family {0} from model {1}", family, aModel);
            return family;
        }
    }

    public class NewsfeedTargets : INewsfeedTargets, IDisposable
    {
        private readonly IWatchableThread watchableThread;
        private readonly IList<string> discoveredProductFamilies;
        private readonly IList<string> defaultValues;
        private readonly Watchable<IEnumerable<string>> current;
        private readonly HouseModelWatcher houseModelWatcher;
        private readonly ILog log;

        public const string kAnyone = "Anyone";

        public NewsfeedTargets(IWatchableThread watchableThread, IStandardHouse house, ISystemInfo systemInfo, ILog log)
        {
            this.watchableThread = watchableThread;
            this.log = log;
            // kAnyone and the platform name are always in the published targets.
            defaultValues = new List<string> { kAnyone, systemInfo.Platform.ToString() };
            discoveredProductFamilies = new List<string>();
            var productFamilyParser = new ProductFamilyParser(this.log);
            // Families are kept once each, in discovery order, and UpdateCurrent runs only when a
            // new one appears.
            houseModelWatcher = new HouseModelWatcher(this.watchableThread, house, model =>
            {
                string family = productFamilyParser.Parse(model);
                if (!string.IsNullOrWhiteSpace(family) && !discoveredProductFamilies.Contains(family))
                {
                    discoveredProductFamilies.Add(family);
                    UpdateCurrent();
                }
            });
            current = new Watchable<IEnumerable<string>>(this.watchableThread, "Targets", defaultValues);
        }

        private void UpdateCurrent()
        {
            // Union keeps the defaults first and drops duplicates, e.g. family "Alpha" gives
            // kAnyone, the platform name, "ProductFamily.Alpha"; ToList publishes a snapshot that
            // later additions do not change.
            current.Update(defaultValues
                .Union(discoveredProductFamilies.Select(f => string.Format("ProductFamily.{0}", f)))
                .ToList());
        }

        public IWatchable<IEnumerable<string>> Current
        {
            get { return current; }
        }

        public void Dispose()
        {
            // The watcher tree is stopped before current is disposed, so no model callback reaches
            // UpdateCurrent afterwards.
            houseModelWatcher?.Dispose();
            current?.Dispose();
        }
    }

    public interface INewsfeedTargets
    {
        IWatchable<IEnumerable<string>> Current { get; }
    }
}
