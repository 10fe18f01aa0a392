// Stand-in of the UPnP control point: the devices of the simulated house (house.json) are found at once, and a device that
// restarts is reported removed and found again; no network traffic.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace CyreTro.Net.ControlPoint
{
    public interface ICpDevice
    {
        string Udn();
        void AddRef();
        void RemoveRef();
    }

    /// <summary>A simulated device: its udn, location, services ("Product", "ContentDirectory", ...) and its entry of house.json.</summary>
    public class CpDevice : ICpDevice
    {
        public CpDevice(JsonElement aData)
        {
            Data = aData;
            Services = aData.GetProperty("services").EnumerateArray().Select(s => s.GetString()).ToArray();
        }

        public JsonElement Data { get; }
        public string[] Services { get; }
        public string Location => "http://127.0.0.1/sim/" + Udn() + "/device.xml";
        public string Udn() => Data.GetProperty("udn").GetString();
        // A simulated device is never freed, so references need no count.
        public void AddRef() { }
        public void RemoveRef() { }
        public bool HasService(string aType) => Services.Contains(aType);
    }

    /// <summary>The simulated house as read from house.json beside the assembly.</summary>
    public static class SimulatedHouse
    {
        private static readonly Lazy<CpDevice[]> iDevices = new Lazy<CpDevice[]>(() =>
        {
            var path = Path.Combine(AppContext.BaseDirectory, "house.json");
            using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                return doc.RootElement.GetProperty("devices").EnumerateArray().Select(d => new CpDevice(d.Clone())).ToArray();
            }
        });

        public static IReadOnlyList<CpDevice> Devices => iDevices.Value;
    }

    public abstract class CpDeviceList : IDisposable
    {
        public delegate void ChangeHandler(CpDeviceList aList, ICpDevice aDevice);

        public abstract void Dispose();
    }

    public abstract class CpDeviceListUpnp : CpDeviceList
    {
        private static readonly List<CpDeviceListUpnp> sLists = new List<CpDeviceListUpnp>();
        private readonly ChangeHandler iAdded;
        private readonly ChangeHandler iRemoved;
        private readonly Dictionary<string, CpDevice> iListed = new Dictionary<string, CpDevice>();
        private bool iDisposed;

        protected CpDeviceListUpnp(ChangeHandler aAdded, ChangeHandler aRemoved)
        {
            iAdded = aAdded;
            iRemoved = aRemoved;
            lock (sLists)
            {
                sLists.Add(this);
            }
            Refresh();
        }

        /// <summary>A device of the house leaves the network (as on a restart): each list that reported it reports it removed.</summary>
        public static void Leave(string aUdn)
        {
            foreach (var list in Lists())
            {
                CpDevice device;
                lock (list.iListed)
                {
                    if (list.iDisposed || !list.iListed.Remove(aUdn, out device))
                    {
                        continue;
                    }
                }
                list.iRemoved(list, device);
            }
        }

        /// <summary>The devices that left come back: each list reports them again.</summary>
        public static void Return()
        {
            foreach (var list in Lists())
            {
                list.Refresh();
            }
        }

        private static CpDeviceListUpnp[] Lists()
        {
            lock (sLists)
            {
                return sLists.ToArray();
            }
        }

        protected abstract bool Matches(CpDevice aDevice);

        /// <summary>Reports each matching device of the house not yet listed.</summary>
        public void Refresh()
        {
            foreach (var device in SimulatedHouse.Devices.Where(Matches))
            {
                Add(device);
            }
        }

        /// <summary>A device location (device.xml uri) of the house adds that device; any other is refused.</summary>
        public bool TryAdd(string aLocation)
        {
            var device = SimulatedHouse.Devices.FirstOrDefault(d => d.Location == aLocation && Matches(d));
            return device != null && Add(device);
        }

        private bool Add(CpDevice aDevice)
        {
            lock (iListed)
            {
                if (iDisposed || iListed.ContainsKey(aDevice.Udn()))
                {
                    return false;
                }
                iListed.Add(aDevice.Udn(), aDevice);
            }
            iAdded(this, aDevice);
            return true;
        }

        /// <summary>Stops reporting.</summary>
        public override void Dispose()
        {
            lock (iListed)
            {
                iDisposed = true;
            }
            lock (sLists)
            {
                sLists.Remove(this);
            }
        }
    }

    public class CpDeviceListUpnpAll : CpDeviceListUpnp
    {
        public CpDeviceListUpnpAll(ChangeHandler aAdded, ChangeHandler aRemoved)
            : base(aAdded, aRemoved)
        {
        }

        protected override bool Matches(CpDevice aDevice) => true;
    }
}

namespace CyreTro.Net.ControlPoint
{
    /// <summary>A service action the device refused, with the device's error code and description.</summary>
    public class ProxyError : System.Exception
    {
        public ProxyError(uint aCode, string aDescription)
            : base(aDescription)
        {
            Code = aCode;
        }

        public uint Code { get; }
    }
}
