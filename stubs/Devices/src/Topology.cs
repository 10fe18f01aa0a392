// Stand-in of the topology layers the app builds over the control point: the network of simulated devices,
// Topology1..6, the house of rooms and the media servers; all state lives on the network (app) thread.
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.Support;
using Devices;
using meldaTo;

namespace CyreTro.Os.App
{
    /// <summary>The simulated devices found so far: players become rooms, media servers become music endpoints.</summary>
    public class TopologyNetwork : ITopologyNetwork, IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly ILog iLog;
        private readonly Dictionary<string, Player> iPlayers = new Dictionary<string, Player>();

        public TopologyNetwork(IWatchableThread aThread, uint aMaxCacheEntries, ILog aLog)
        {
            iThread = aThread;
            iLog = aLog;
            Rooms = new WatchableUnordered<IStandardRoom>(this);
            Servers = new WatchableOrdered<IProxyMediaEndpoint>(this);
        }

        internal WatchableUnordered<IStandardRoom> Rooms { get; }
        internal WatchableOrdered<IProxyMediaEndpoint> Servers { get; }
        internal IEnumerable<Player> Players => iPlayers.Values;

        public void Assert() => iThread.Assert();
        public void Schedule(Action aAction) => iThread.Schedule(aAction);
        public void Execute(Action aAction) => iThread.Execute(aAction);

        /// <summary>The player of a simulated device, made on first use; call on the network thread.</summary>
        internal Player PlayerOf(CpDevice aDevice)
        {
            if (!iPlayers.TryGetValue(aDevice.Udn(), out var player))
            {
                player = new Player(this, aDevice, iLog);
                iPlayers.Add(aDevice.Udn(), player);
            }
            return player;
        }

        public void Add(ICpDevice aDevice)
        {
            var device = (CpDevice)aDevice;
            Schedule(() =>
            {
                if (device.HasService("Product"))
                {
                    var player = PlayerOf(device);
                    if (!Rooms.Values.Contains(player))
                    {
                        Rooms.Add(player);
                    }
                }
                else if (device.HasService("ContentDirectory") && !Servers.Values.Any(s => s.Udn == device.Udn()))
                {
                    Servers.Add(new MediaServer(this, device), (uint)Servers.Values.Count());
                }
            });
        }

        public void Remove(ICpDevice aDevice)
        {
            Schedule(() =>
            {
                if (iPlayers.TryGetValue(aDevice.Udn(), out var player))
                {
                    Rooms.Remove(player);
                }
                foreach (var server in Servers.Values.Where(s => s.Udn == aDevice.Udn()))
                {
                    Servers.Remove(server);
                }
            });
        }

        public void Suspend() { }
        public void Resume() { }

        public void Dispose()
        {
            Execute(() =>
            {
                foreach (var player in iPlayers.Values)
                {
                    player.Dispose();
                }
                Rooms.Dispose();
                Servers.Dispose();
            });
        }
    }

    /// <summary>The product of each room.</summary>
    public class Topology1 : ITopology1, IUnorderedWatcher<IStandardRoom>, IDisposable
    {
        private readonly WatchableUnordered<IProxyProduct> iProducts;
        private readonly Dictionary<IStandardRoom, IProxyProduct> iByRoom = new Dictionary<IStandardRoom, IProxyProduct>();

        public Topology1(TopologyNetwork aNetwork, ILog aLog)
        {
            TopologyNetwork = aNetwork;
            iProducts = new WatchableUnordered<IProxyProduct>(aNetwork);
            aNetwork.Schedule(() => aNetwork.Rooms.AddWatcher(this));
        }

        public TopologyNetwork TopologyNetwork { get; }
        public ITopologyNetwork Network => TopologyNetwork;
        public IWatchableUnordered<IProxyProduct> Products => iProducts;

        public void UnorderedOpen() { }
        public void UnorderedInitialised() { }
        public void UnorderedClose() { }

        public void UnorderedAdd(IStandardRoom aItem)
        {
            iByRoom[aItem] = new ProxyProduct((Player)aItem);
            iProducts.Add(iByRoom[aItem]);
        }

        public void UnorderedRemove(IStandardRoom aItem)
        {
            iProducts.Remove(iByRoom[aItem]);
            iByRoom.Remove(aItem);
        }

        public void Dispose() => TopologyNetwork.Execute(() => TopologyNetwork.Rooms.RemoveWatcher(this));
    }

    public class Topology2 : TopologyLayer
    {
        public Topology2(Topology1 aTopology1, ILog aLog) : base(aTopology1.TopologyNetwork) { }
    }

    public class Topology3 : TopologyLayer
    {
        public Topology3(Topology2 aTopology2, ILog aLog) : base(aTopology2.TopologyNetwork) { }
    }

    public class Topology4 : TopologyLayer
    {
        public Topology4(Topology3 aTopology3, ILog aLog) : base(aTopology3.TopologyNetwork) { }
    }

    public class Topology5 : TopologyLayer
    {
        public Topology5(Topology4 aTopology4, ILog aLog) : base(aTopology4.TopologyNetwork) { }
    }

    /// <summary>The rooms of the house.</summary>
    public class Topology6 : TopologyLayer
    {
        public Topology6(Topology5 aTopology5, ILog aLog) : base(aTopology5.TopologyNetwork) { }

        public IWatchableUnordered<IStandardRoom> Rooms => TopologyNetwork.Rooms;
    }

    /// <summary>The rooms ordered by name, the senders, the registrations and whether multiroom is possible (017's MultiroomWatcher).</summary>
    public class StandardHouse : IStandardHouse, IUnorderedWatcher<IStandardRoom>, IDisposable
    {
        private readonly TopologyNetwork iNetwork;
        private readonly IWatchableUnordered<IStandardRoom> iSource;
        private readonly WatchableOrdered<IStandardRoom> iRooms;
        private readonly WatchableOrdered<IStandardRoom> iRoomsAll;
        private readonly WatchableOrdered<IProxySender> iSenders;
        private readonly Watchable<IEnumerable<ITopologyRegistration>> iRegistrations;
        private readonly Watchable<bool> iHasMultiroom;
        private readonly MultiroomWatcher iMultiroom;

        public StandardHouse(TopologyNetwork aNetwork, IWatchableUnordered<IStandardRoom> aRooms, ILog aLog)
        {
            iNetwork = aNetwork;
            iSource = aRooms;
            iRooms = new WatchableOrdered<IStandardRoom>(aNetwork);
            iRoomsAll = new WatchableOrdered<IStandardRoom>(aNetwork);
            iSenders = new WatchableOrdered<IProxySender>(aNetwork);
            iRegistrations = new Watchable<IEnumerable<ITopologyRegistration>>(aNetwork, "Registrations", new ITopologyRegistration[0]);
            iHasMultiroom = new Watchable<bool>(aNetwork, "HasMultiroom", false);
            aNetwork.Schedule(() => iSource.AddWatcher(this));
            iMultiroom = new MultiroomWatcher(this, iHasMultiroom);
        }

        public IWatchableOrdered<IStandardRoom> Rooms => iRooms;
        public IWatchableOrdered<IStandardRoom> RoomsAvailable => iRooms;
        public IWatchableOrdered<IStandardRoom> RoomsAll => iRoomsAll;
        public IWatchableOrdered<IProxySender> Senders => iSenders;
        public IWatchable<IEnumerable<ITopologyRegistration>> Registrations => iRegistrations;
        public IWatchable<bool> HasMultiroom => iHasMultiroom;
        public ITopologyNetwork Network => iNetwork;

        public void UnorderedOpen() { }
        public void UnorderedInitialised() { }
        public void UnorderedClose() { }

        public void UnorderedAdd(IStandardRoom aItem)
        {
            iRoomsAll.Add(aItem, (uint)iRoomsAll.Values.Count());
            iRooms.Add(aItem, (uint)iRooms.Values.Count(r => string.CompareOrdinal(r.Name, aItem.Name) < 0));
            if (((Player)aItem).IsSender)
            {
                iSenders.Add(new ProxySender((Player)aItem), (uint)iSenders.Values.Count());
            }
            UpdateRegistrations();
        }

        public void UnorderedRemove(IStandardRoom aItem)
        {
            iRooms.Remove(aItem);
            iRoomsAll.Remove(aItem);
            foreach (var sender in iSenders.Values.Where(s => s.Device == aItem))
            {
                iSenders.Remove(sender);
            }
            UpdateRegistrations();
        }

        private void UpdateRegistrations()
        {
            iRegistrations.Update(iRooms.Values.Cast<Player>().Select(p => new Registration(p.Name, p.ProductId, p.ModelName, "Simulated", p.ProductImageUri)).ToArray());
        }

        public void Dispose()
        {
            iMultiroom.Dispose();
            iNetwork.Execute(() => iSource.RemoveWatcher(this));
            iRooms.Dispose();
            iSenders.Dispose();
        }

        private record Registration(string Room, string ProductId, string ModelName, string ManufacturerName, string ProductImageUri) : ITopologyRegistration;
    }

    /// <summary>The media servers of the house as music endpoints; there are no other endpoints.</summary>
    public class StandardMedia : IStandardMedia, IDisposable
    {
        private readonly TopologyNetwork iNetwork;

        public StandardMedia(TopologyNetwork aNetwork, ILog aLog)
        {
            iNetwork = aNetwork;
            MusicEndpoint = new Watchable<IMusicEndpoint>(aNetwork, "MusicEndpoint", null);
            OtherEndpoints = new WatchableUnordered<IProxyMediaEndpoint>(aNetwork);
        }

        public IWatchableOrdered<IProxyMediaEndpoint> MusicEndpoints => iNetwork.Servers;
        public IWatchable<IMusicEndpoint> MusicEndpoint { get; }
        public IWatchableUnordered<IProxyMediaEndpoint> OtherEndpoints { get; }

        // The simulated house has no local endpoint to select.
        public void SetLocal(string aId) { }

        public void Dispose() { }
    }
}

namespace Devices
{
    /// <summary>Topology2..5 stand in for the layers between products and rooms (groups, sources, zones); the simulated players hold those themselves.</summary>
    public abstract class TopologyLayer : IDisposable
    {
        protected TopologyLayer(CyreTro.Os.App.TopologyNetwork aNetwork)
        {
            TopologyNetwork = aNetwork;
        }

        public CyreTro.Os.App.TopologyNetwork TopologyNetwork { get; }
        public void Dispose() { }
    }
}

namespace CyreTro.Net.ControlPoint
{
    /// <summary>Stand-in: passes on the devices of InjectorAll that offer the given service.</summary>
    public class InjectorAllWatcherService : IInjectorAllWatcher
    {
        private readonly string iType;
        private readonly Action<ICpDevice> iAdded;
        private readonly Action<ICpDevice> iRemoved;

        public InjectorAllWatcherService(string aDomain, string aType, uint aVersion, ILog aLog, Action<ICpDevice> aAdded, Action<ICpDevice> aRemoved)
        {
            iType = aType;
            iAdded = aAdded;
            iRemoved = aRemoved;
        }

        public void OnDeviceAdded(ICpDevice aDevice)
        {
            if (((CpDevice)aDevice).HasService(iType))
            {
                iAdded(aDevice);
            }
        }

        public void OnDeviceRemoved(ICpDevice aDevice)
        {
            if (((CpDevice)aDevice).HasService(iType))
            {
                iRemoved(aDevice);
            }
        }
    }
}
