// Stand-in of the configurable, updatable devices: each simulated player also offers its system, product,
// configuration, privacy and software update services; a boot to main or fallback re-reports the device, and a recovery
// or a new room name restarts it.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using Devices;
using lorbeTor.Topology.Updates;
using meldaTo;

namespace CyreTro.Os.App
{
    public class TopologyVolkano : ITopologyVolkano, IInjectorAllWatcher, IDisposable
    {
        private readonly TopologyNetwork iNetwork;
        private readonly WatchableUnordered<IVolkanoDevice> iDevices;

        public TopologyVolkano(ILog aLog, TopologyNetwork aNetwork, IWatchableThread aThread)
        {
            iNetwork = aNetwork;
            iDevices = new WatchableUnordered<IVolkanoDevice>(aThread);
        }

        public IWatchableUnordered<IVolkanoDevice> Devices => iDevices;

        public void OnDeviceAdded(ICpDevice aDevice)
        {
            var device = (CpDevice)aDevice;
            if (device.HasService("Volkano"))
            {
                iNetwork.Schedule(() => iDevices.Add(new VolkanoDevice(iNetwork.PlayerOf(device), false, Reboot)));
            }
        }

        public void OnDeviceRemoved(ICpDevice aDevice)
        {
            iNetwork.Schedule(() => Remove(aDevice.Udn()));
        }

        private void Remove(string aUdn)
        {
            foreach (var device in iDevices.Values.Where(d => d.Udn == aUdn))
            {
                iDevices.Remove(device);
            }
        }

        private void Reboot(Player aPlayer, bool aFallback)
        {
            Remove(aPlayer.Udn);
            iDevices.Add(new VolkanoDevice(aPlayer, aFallback, Reboot));
        }

        public void Dispose() => iDevices.Dispose();
    }
}

namespace Devices
{
    internal class VolkanoDevice : IVolkanoDevice
    {
        public VolkanoDevice(Player aPlayer, bool aFallback, Action<Player, bool> aReboot)
        {
            IsFallback = aFallback;
            ProxyVolkano = new ProxyVolkano(aPlayer, aReboot);
            ProxyProduct = new ProxyProduct(aPlayer);
            ProxyConfigApp = new ProxyConfigApp(aPlayer);
            ProxyPrivacy = new ProxyPrivacy(aPlayer);
            ProxyUpdate = new ProxyUpdate(aPlayer);
        }

        public string Udn => ProxyVolkano.Device.Udn;
        public string MacAddress => ProxyVolkano.MacAddress;
        public string ModelName => ProxyProduct.ModelName;
        public bool IsMain => !IsFallback;
        public bool IsFallback { get; }
        public bool SupportsConfiguration => IsMain;
        public IProxyVolkano ProxyVolkano { get; }
        public IProxyProduct ProxyProduct { get; }
        public IProxyConfigApp ProxyConfigApp { get; }
        public IProxyPrivacy ProxyPrivacy { get; }
        public IProxyUpdate ProxyUpdate { get; }
    }

    internal class ProxyVolkano : Proxy, IProxyVolkano
    {
        private readonly Action<Player, bool> iReboot;

        public ProxyVolkano(Player aPlayer, Action<Player, bool> aReboot) : base(aPlayer)
        {
            iReboot = aReboot;
        }

        public string MacAddress => iPlayer.MacAddress;
        public string ProductId => iPlayer.ProductId;
        public string SoftwareVersion => iPlayer.SoftwareVersion;

        public Task BootToMain() => iPlayer.Run(() => iReboot(iPlayer, false));
        public Task BootToFallback() => iPlayer.Run(() => iReboot(iPlayer, true));
    }

    internal class ProxyPrivacy : Proxy, IProxyPrivacy
    {
        public ProxyPrivacy(Player aPlayer) : base(aPlayer)
        {
            PolicyDetails = new Watchable<IPrivacyPolicyDetails>(aPlayer.Network, "PolicyDetails", new PrivacyPolicyDetails());
        }

        public IWatchable<IPrivacyPolicyDetails> PolicyDetails { get; }

        public Task AcceptCurrentPolicy(bool crashReportingEnabled, bool analyticsEnabled) => iPlayer.Run(() =>
        {
            iPlayer.Config["Privacy.CrashReporting"] = crashReportingEnabled.ToString();
            iPlayer.Config["Privacy.Analytics"] = analyticsEnabled.ToString();
        });
    }

    internal class ProxyUpdate : Proxy, IProxyUpdate
    {
        public ProxyUpdate(Player aPlayer) : base(aPlayer) { }

        public bool SupportsV2 => iPlayer.Update.SupportsV2;
        public IWatchable<ISoftwareStatus> SoftwareStatus => iPlayer.Update.SoftwareStatus;
        public IWatchable<IExecutorStatus> ExecutorStatus => iPlayer.Update.ExecutorStatus;
        public IWatchable<IJobStatus> JobStatus => iPlayer.Update.JobStatus;

        public Task Apply() => iPlayer.Run(() => iPlayer.Update.Start(false));
        public Task Recover() => iPlayer.Run(() => iPlayer.Update.Start(true));
        public Task<uint> Apply2() => iPlayer.Run(() => iPlayer.Update.Start(false));
        public Task<uint> Recover2() => iPlayer.Run(() => iPlayer.Update.Start(true));
    }

    /// <summary>A device's restart: it leaves the network, and once the app has seen it go, it comes back (main software).</summary>
    internal static class Restart
    {
        public static void Of(Player aPlayer, Action aWhileOff = null) => aPlayer.Network.Schedule(() =>
        {
            CpDeviceListUpnp.Leave(aPlayer.Udn);
            aPlayer.Network.Schedule(() =>
            {
                aWhileOff?.Invoke();
                CpDeviceListUpnp.Return();
            });
        });
    }

    internal record SoftwareStatus(ESoftwareStatus Status, UpdateInfo UpdateInfo) : ISoftwareStatus;
    internal record ExecutorStatus(EExecutorStatus Status) : IExecutorStatus;
    internal record JobStatus(IEnumerable<JobStatusDetails> Jobs) : IJobStatus;

    /// <summary>The software update of a player (house.json "update"): a job runs on the network thread and closes with the outcome the data names.</summary>
    internal class UpdateState
    {
        private readonly Player iPlayer;
        private readonly bool iFails;
        private UpdateDetails iUpdate;
        private uint iJobId;

        public UpdateState(Player aPlayer, JsonElement aDevice)
        {
            iPlayer = aPlayer;
            bool has = aDevice.TryGetProperty("update", out var update);
            iUpdate = has ? new UpdateDetails { Version = update.GetProperty("version").GetString(), Date = update.GetProperty("date").GetString() } : null;
            iFails = has && update.GetProperty("outcome").GetString() == "failure";
            SupportsV2 = !has || update.GetProperty("v2").GetBoolean();
            SoftwareStatus = new Watchable<ISoftwareStatus>(aPlayer.Network, "SoftwareStatus", Status());
            ExecutorStatus = new Watchable<IExecutorStatus>(aPlayer.Network, "ExecutorStatus", new ExecutorStatus(EExecutorStatus.Idle));
            JobStatus = new Watchable<IJobStatus>(aPlayer.Network, "JobStatus", new JobStatus(new JobStatusDetails[0]));
        }

        public bool SupportsV2 { get; }
        public Watchable<ISoftwareStatus> SoftwareStatus { get; }
        public Watchable<IExecutorStatus> ExecutorStatus { get; }
        public Watchable<IJobStatus> JobStatus { get; }

        private ISoftwareStatus Status() => iUpdate == null
            ? new SoftwareStatus(ESoftwareStatus.No_Updates, null)
            : new SoftwareStatus(ESoftwareStatus.Updates_Available, new UpdateInfo { Updates = new[] { iUpdate }, ExaktUpdates = new ExaktUpdateDetails[0] });

        /// <summary>Opens a job (804 when there is nothing to apply) and closes it on the network thread.</summary>
        public uint Start(bool aRecover)
        {
            if (!aRecover && iUpdate == null)
            {
                throw new ProxyError(804, "No update to apply");
            }
            uint id = ++iJobId;
            ExecutorStatus.Update(new ExecutorStatus(EExecutorStatus.Updating));
            Job(new JobStatusDetails { Id = id, Status = EJobStatus.eJobStatusOpen, Outcome = EJobOutcome.eJobOutcomeNone, Message = "Updating" });
            iPlayer.Network.Schedule(() =>
            {
                // The data's outcome is the update's; a recovery reinstalls the main software, and the device restarts into it.
                var fails = iFails && !aRecover;
                if (aRecover)
                {
                    Restart.Of(iPlayer);
                }
                else if (!fails)
                {
                    iPlayer.SoftwareVersion = iUpdate.Version;
                    iUpdate = null;
                    SoftwareStatus.Update(Status());
                }
                ExecutorStatus.Update(new ExecutorStatus(fails ? EExecutorStatus.Error : EExecutorStatus.Success));
                Job(new JobStatusDetails { Id = id, Status = EJobStatus.eJobStatusClosed, Outcome = fails ? EJobOutcome.eJobOutcomeFailure : EJobOutcome.eJobOutcomeSuccess,
                    CloseMessage = fails ? "Update failed" : "Update complete" });
            });
            return id;
        }

        private void Job(JobStatusDetails aJob)
        {
            JobStatus.Update(new JobStatus(JobStatus.Value.Jobs.Where(j => j.Id != aJob.Id).Append(aJob).ToArray()));
        }
    }
}
