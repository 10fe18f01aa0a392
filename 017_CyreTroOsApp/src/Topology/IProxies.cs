using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy for a playlist source: its tracks (written through IPlaylistWriter), the current
    /// track's id and index, next-track info and transport.
    /// </summary>
    public interface IProxyPlaylist : IProxy, IPlaylistWriter, IDisposable
    {
        string ProtocolInfo { get; }
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }
        IWatchable<uint> Id { get; }
        IWatchable<int> InfoCurrentIndex { get; }
        IWatchable<IInfoMetadata> InfoNext { get; }
        IWatchable<string> TransportState { get; }
        IWatchable<bool> Repeat { get; }
        IWatchable<bool> Shuffle { get; }

        Task Play();
        Task Pause();
        Task Stop();
        Task Previous();
        Task Next();
        Task SeekSecondAbsolute(uint aValue);
        Task SeekSecondRelative(int aValue);
        Task SetRepeat(bool aValue);
        Task SetShuffle(bool aValue);
    }

    /// <summary>
    /// Proxy for a radio source: its presets and transport (no skip, repeat or shuffle).
    /// </summary>
    public interface IProxyRadio : IProxy, IDisposable
    {
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }
        IWatchable<string> TransportState { get; }

        Task Play();
        Task Pause();
        Task Stop();
        Task SeekSecondAbsolute(uint aValue);
        Task SeekSecondRelative(int aValue);
    }

    /// <summary>
    /// Proxy for a disc player source: its tracks and transport.
    /// </summary>
    public interface IProxySdp : IProxy, IDisposable
    {
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }
        IWatchable<string> TransportState { get; }
        IWatchable<bool> Repeat { get; }
        IWatchable<bool> Shuffle { get; }

        Task Play();
        Task Pause();
        Task Stop();
        Task Previous();
        Task Next();
        Task SeekSecondAbsolute(uint aValue);
        Task SeekSecondRelative(int aValue);
        Task SetRepeat(bool aValue);
        Task SetShuffle(bool aValue);
    }

    /// <summary>
    /// Proxy for pins: device pins up to DeviceMaxCount, then account pins up to AccountMaxCount.
    /// </summary>
    public interface IProxyPins : IProxy, IDisposable
    {
        IReadOnlyCollection<string> SupportedModes { get; }
        uint DeviceMaxCount { get; }
        IWatchable<uint> AccountMaxCount { get; }
        IWatchable<uint> DevicePinCountSparse { get; }
        IWatchable<uint> AccountPinCountSparse { get; }
        IWatchable<bool> AccountPinsEnabled { get; }
        IWatchable<bool> CloudConnected { get; }
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }
        IWatchable<IWatchableSnapshot<IMediaPreset>> SnapshotSparse { get; }

        Task Delete(uint aId);
        Task Swap(uint aIndex1, uint aId1, uint aIndex2, uint aId2);
        Task Set(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aDescription, bool aShuffle, string aArtworkUri);
    }

    /// <summary>
    /// Proxy for a sender; its metadata is what a receiver plays to listen to it.
    /// </summary>
    public interface IProxySender : IProxy, IDisposable
    {
        IWatchable<ISenderMetadata> Metadata { get; }
    }

    /// <summary>
    /// Proxy for the info service: details of the current track.
    /// </summary>
    public interface IProxyInfo : IProxy, IDisposable
    {
        IWatchable<IInfoDetails> Details { get; }
    }

    /// <summary>
    /// Proxy for the device's configuration values; TryGetValue gives (found, value).
    /// </summary>
    public interface IProxyConfigApp : IProxy, IDisposable
    {
        Task<(bool, string)> TryGetValue(string aKey);
        Task ResetAll();
        Task<IEnumerable<IConfigAppKey>> GetKeys();
        Task SetValue(string aKey, string aValue);
    }

    /// <summary>
    /// One setting as the device describes it: enum settings carry their allowed values, string
    /// settings their length limits; the other metadata is null.
    /// </summary>
    public interface IConfigAppKey
    {
        string Key { get; }
        bool RequiresReboot { get; }
        IEnumValueMetadata EnumValueMetadata { get; }
        IStringValueMetadata StringValueMetadata { get; }
    }

    /// <summary>
    /// Proxy for the OAuth service holding the device's tokens per service.
    /// </summary>
    public interface IProxyOAuth : IProxy, IDisposable
    {
        IEnumerable<string> SupportedServiceIds { get; }
        IWatchable<IServiceStatus> ServiceStatus { get; }

        Task SetToken(string aServiceId, string aTokenId, string aToken, bool aIsLongLived);
        Task ClearShortLivedToken(string aServiceId, string aTokenId);
        Task ClearLongLivedToken(string aServiceId, string aTokenId);
    }

    /// <summary>
    /// Proxy for the credentials service; Create subscribes to the credentials of one service.
    /// </summary>
    public interface IProxyCredentials : IProxy, IDisposable
    {
        void Create(string aServiceId, Action<ICredentialsSubscription> aCallback);
    }

    /// <summary>
    /// Proxy for the cloud service: the device's association (made with the user's token) and its answer to a locality challenge.
    /// </summary>
    public interface IProxyCloud : IProxy, IDisposable
    {
        IWatchable<string> AccountId { get; }
        IWatchable<string> AssociationStatus { get; }

        Task Associate(string aToken);
        Task<string> GetChallengeResponse(string aChallenge);
    }

    /// <summary>
    /// Proxy for the product service: room, name, model and images.
    /// </summary>
    public interface IProxyProduct : IProxy, IDisposable
    {
        IWatchable<string> Room { get; }
        IWatchable<string> Name { get; }
        string ModelName { get; }
        string ProductId { get; }
        string ProductImageUri { get; }
        string ProductHiresImageUri { get; }
        IWatchable<IEnumerable<ITopologySource>> Sources { get; }
    }

    /// <summary>
    /// Proxy for the device's system service: identity, software version and boot mode.
    /// </summary>
    public interface IProxyVolkano : IProxy, IDisposable
    {
        string MacAddress { get; }
        string ProductId { get; }
        string SoftwareVersion { get; }

        Task BootToMain();
        Task BootToFallback();
    }

    /// <summary>
    /// Proxy for the debug service; SendLog asks the device to send its log.
    /// </summary>
    public interface IProxyDebug : IProxy, IDisposable
    {
        Task SendLog(string aData);
    }

    /// <summary>
    /// Proxy for a media endpoint (a media server or a streaming service seen as one).
    /// </summary>
    public interface IProxyMediaEndpoint : IProxy, IDisposable
    {
        string Id { get; }
        string Name { get; }
        string Udn { get; }
        string Artwork { get; }
        string ModelName { get; }
        string ModelInfo { get; }
        IEnumerable<string> Attributes { get; }

        void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, string[] aLocale);
        void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale);
        Task<IMediaMetadata> GetFurtherInfo(IMediaMetadata aMetadata, CancellationToken aCancellationToken);
    }

    public interface IProxyMediaEndpointV1 : IProxy, IDisposable
    {
    }
}
