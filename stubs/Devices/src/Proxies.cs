// Stand-in of the device services: each proxy hands the app's commands to the simulated player and reports its state.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace Devices
{
    /// <summary>The devices' way to the vendor's cloud and the streaming services; the start points it at the stand-in servers.</summary>
    public static class Cloud
    {
        public static Func<HttpMessageHandler> Handler { get; set; }

        // Unset, the devices' requests go out as they are.
        internal static HttpMessageHandler Create() => Handler?.Invoke() ?? new HttpClientHandler();
    }

    internal abstract class Proxy : IProxy, IDisposable
    {
        protected readonly Player iPlayer;

        protected Proxy(Player aPlayer)
        {
            iPlayer = aPlayer;
        }

        public IDevice Device => iPlayer;
        public virtual void Dispose() { }
    }

    internal class ProxyPlaylist : Proxy, IProxyPlaylist
    {
        public ProxyPlaylist(Player aPlayer) : base(aPlayer) { }

        public string ProtocolInfo => "http-get:*:audio/x-flac:*,http-get:*:audio/mpeg:*";
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iPlayer.PlaylistSnapshot;
        public IWatchable<uint> Id => iPlayer.PlaylistId;
        public IWatchable<int> InfoCurrentIndex => iPlayer.InfoCurrentIndex;
        public IWatchable<IInfoMetadata> InfoNext => iPlayer.InfoNext;
        public IWatchable<string> TransportState => iPlayer.PlaylistTransport;
        public IWatchable<bool> Repeat => iPlayer.Repeat;
        public IWatchable<bool> Shuffle => iPlayer.Shuffle;
        public uint TracksMax => iPlayer.TracksMax;

        public Task Play() => Transport(CyreTro.Os.App.TransportState.kPlaying);
        public Task Pause() => Transport(CyreTro.Os.App.TransportState.kPaused);
        public Task Stop() => Transport(CyreTro.Os.App.TransportState.kStopped);
        public Task Previous() => iPlayer.Run(() => iPlayer.Skip(-1));
        public Task Next() => iPlayer.Run(() => iPlayer.Skip(1));
        public Task SeekSecondAbsolute(uint aValue) => iPlayer.Run(() => iPlayer.Seek(aValue));
        public Task SeekSecondRelative(int aValue) => iPlayer.Run(() => iPlayer.Seek(iPlayer.Seconds.Value + (long)aValue));
        public Task SetRepeat(bool aValue) => iPlayer.Run(() => iPlayer.Repeat.Update(aValue));
        public Task SetShuffle(bool aValue) => iPlayer.Run(() => iPlayer.Shuffle.Update(aValue));

        public Task<IMediaPresetIdentifier> Insert(IMediaPresetIdentifier aAfterId, string aUri, IMediaMetadata aMetadata, bool aPlay)
            => iPlayer.Run(() => iPlayer.Insert(iPlayer.IndexOf(aAfterId) + 1, aUri, aMetadata, aPlay));
        public Task<IMediaPresetIdentifier> InsertNext(string aUri, IMediaMetadata aMetadata, bool aPlay)
            => iPlayer.Run(() => iPlayer.Insert(iPlayer.CurrentIndex + 1, aUri, aMetadata, aPlay));
        public Task<IMediaPresetIdentifier> InsertEnd(string aUri, IMediaMetadata aMetadata, bool aPlay)
            => iPlayer.Run(() => iPlayer.Insert(iPlayer.TrackCount, aUri, aMetadata, aPlay));
        public Task Delete(IMediaPresetIdentifier aId) => iPlayer.Run(() => iPlayer.Delete(aId));
        public Task DeleteAll() => iPlayer.Run(() => iPlayer.DeleteAll());

        private Task Transport(string aState) => iPlayer.Run(() => iPlayer.SetTransport(iPlayer.PlaylistTransport, aState, SourceExtensions.kSourceTypePlaylist));
    }

    internal class ProxyRadio : Proxy, IProxyRadio
    {
        public ProxyRadio(Player aPlayer) : base(aPlayer) { }

        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iPlayer.RadioSnapshot;
        public IWatchable<string> TransportState => iPlayer.RadioTransport;

        public Task Play() => Transport(CyreTro.Os.App.TransportState.kPlaying);
        public Task Pause() => Transport(CyreTro.Os.App.TransportState.kPaused);
        public Task Stop() => Transport(CyreTro.Os.App.TransportState.kStopped);
        public Task SeekSecondAbsolute(uint aValue) => iPlayer.Run(() => iPlayer.Seek(aValue));
        public Task SeekSecondRelative(int aValue) => iPlayer.Run(() => iPlayer.Seek(iPlayer.Seconds.Value + (long)aValue));

        private Task Transport(string aState) => iPlayer.Run(() => iPlayer.SetTransport(iPlayer.RadioTransport, aState, SourceExtensions.kSourceTypeRadio));
    }

    internal class ProxyReceiver : Proxy, IProxyReceiver
    {
        public ProxyReceiver(Player aPlayer) : base(aPlayer) { }

        public string ProtocolInfo => "ohz:*:*:*,ohm:*:*:*,ohu:*.*.*";
        public IWatchable<IInfoMetadata> Metadata => iPlayer.Metadata;
        public IWatchable<string> TransportState => iPlayer.ReceiverTransport;

        public Task Play() => iPlayer.Run(() => iPlayer.Refresh());
        public Task Play(ISenderMetadata aMetadata) => iPlayer.Run(() => iPlayer.Listen(aMetadata));
        public Task Stop() => iPlayer.Run(() => iPlayer.Disconnect());
        public Task Disconnect() => iPlayer.Run(() => iPlayer.Disconnect());
    }

    internal class ProxySender : Proxy, IProxySender
    {
        public ProxySender(Player aPlayer) : base(aPlayer) { }

        public IWatchable<ISenderMetadata> Metadata => iPlayer.SenderMetadata;
    }

    internal class ProxyInfo : Proxy, IProxyInfo
    {
        public ProxyInfo(Player aPlayer) : base(aPlayer) { }

        public IWatchable<IInfoDetails> Details => iPlayer.Details;
    }

    internal class ProxyPins : Proxy, IProxyPins
    {
        public ProxyPins(Player aPlayer) : base(aPlayer)
        {
            AccountMaxCount = new Watchable<uint>(aPlayer.Network, "AccountMaxCount", 0);
            AccountPinCountSparse = new Watchable<uint>(aPlayer.Network, "AccountPinCountSparse", 0);
            AccountPinsEnabled = new Watchable<bool>(aPlayer.Network, "AccountPinsEnabled", false);
            CloudConnected = new Watchable<bool>(aPlayer.Network, "CloudConnected", false);
        }

        public IReadOnlyCollection<string> SupportedModes => new[] { "source", "transport", "tunein" };
        public uint DeviceMaxCount => iPlayer.PinsMax;
        public IWatchable<uint> AccountMaxCount { get; }
        public IWatchable<uint> DevicePinCountSparse => iPlayer.DevicePinCount;
        public IWatchable<uint> AccountPinCountSparse { get; }
        public IWatchable<bool> AccountPinsEnabled { get; }
        public IWatchable<bool> CloudConnected { get; }
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iPlayer.PinsSnapshot;
        public IWatchable<IWatchableSnapshot<IMediaPreset>> SnapshotSparse => iPlayer.PinsSnapshotSparse;

        public Task Delete(uint aId) => iPlayer.Run(() => iPlayer.DeletePin(aId));
        public Task Swap(uint aIndex1, uint aId1, uint aIndex2, uint aId2) => iPlayer.Run(() => iPlayer.SwapPins(aIndex1, aIndex2));
        public Task Set(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aDescription, bool aShuffle, string aArtworkUri)
            => iPlayer.Run(() => { iPlayer.SetPin(aIndex, aMode, aType, aUri, aTitle, aArtworkUri, aShuffle); iPlayer.Refresh(); });
    }

    internal class ProxyProduct : Proxy, IProxyProduct
    {
        public ProxyProduct(Player aPlayer) : base(aPlayer)
        {
            Room = new Watchable<string>(aPlayer.Network, "Room", aPlayer.Name);
            Name = new Watchable<string>(aPlayer.Network, "Name", aPlayer.ProductName);
        }

        public IWatchable<string> Room { get; }
        public IWatchable<string> Name { get; }
        public string ModelName => iPlayer.ModelName;
        public string ProductId => iPlayer.ProductId;
        public string ProductImageUri => iPlayer.ProductImageUri;
        public string ProductHiresImageUri => iPlayer.ProductHiresImageUri;
        public IWatchable<IEnumerable<ITopologySource>> Sources => iPlayer.Sources;
    }

    internal class ProxyConfigApp : Proxy, IProxyConfigApp
    {
        public ProxyConfigApp(Player aPlayer) : base(aPlayer) { }

        public Task<(bool, string)> TryGetValue(string aKey) => iPlayer.Run(() => (iPlayer.Config.TryGetValue(aKey, out var value), value));
        // A factory reset puts the settings back to the device's own and restarts it under them.
        public Task ResetAll() => iPlayer.Run(() =>
        {
            iPlayer.ResetConfig();
            Restart.Of(iPlayer, () =>
            {
                iPlayer.Name = iPlayer.Config["Product.Room"];
                iPlayer.SourcesFollowConfig();
            });
        });
        public Task<IEnumerable<IConfigAppKey>> GetKeys() => Task.FromResult<IEnumerable<IConfigAppKey>>(iPlayer.ConfigKeys);
        // A new room name takes a restart: the device leaves the network and comes back under that name; a source's
        // name or visibility changes its sources at once.
        public Task SetValue(string aKey, string aValue) => iPlayer.Run(() =>
        {
            iPlayer.Config[aKey] = aValue;
            if (aKey == "Product.Room")
            {
                Restart.Of(iPlayer, () => iPlayer.Name = aValue);
            }
            else if (aKey.StartsWith("Source."))
            {
                iPlayer.SourcesFollowConfig();
            }
        });
    }

    internal class ProxyDebug : Proxy, IProxyDebug
    {
        public ProxyDebug(Player aPlayer) : base(aPlayer) { }

        // The simulated device has no log to send.
        public Task SendLog(string aData) => Task.CompletedTask;
    }

    internal class ProxyCloud : Proxy, IProxyCloud
    {
        public ProxyCloud(Player aPlayer) : base(aPlayer) { aPlayer.FollowCloud(); }

        public IWatchable<string> AccountId => iPlayer.CloudAccountId;
        public IWatchable<string> AssociationStatus => iPlayer.CloudAssociation;

        // The device takes the user's token and goes on to sign in to the cloud with it: it joins the user's account's
        // devices and then reports its own account id and association; no token, no association.
        public Task Associate(string aToken)
        {
            if (string.IsNullOrEmpty(aToken)) return Task.FromException(new InvalidOperationException("no token"));
            var device = JsonSerializer.Serialize(new { serialNumber = iPlayer.ProductId, model = iPlayer.ModelName, name = iPlayer.Name, image = iPlayer.ProductImageUri });
            var http = new HttpClient(Cloud.Create());
            var request = new HttpRequestMessage(HttpMethod.Post, "https://api.vendor.example/devices") { Content = new StringContent(device, Encoding.UTF8, "application/json") };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", aToken);
            http.SendAsync(request).ContinueWith(t =>
            {
                http.Dispose();
                if (t.IsCompletedSuccessfully && t.Result.IsSuccessStatusCode)
                {
                    iPlayer.Run(() =>
                    {
                        iPlayer.CloudChanges++;
                        iPlayer.CloudAccountId.Update("device-" + iPlayer.ProductId);
                        iPlayer.CloudAssociation.Update("Associated");
                    });
                }
            });
            return Task.CompletedTask;
        }

        // The proof of locality: a digest of the device's product id and the challenge.
        public Task<string> GetChallengeResponse(string aChallenge)
            => Task.FromResult(Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(iPlayer.ProductId + ":" + aChallenge))));
    }
}
