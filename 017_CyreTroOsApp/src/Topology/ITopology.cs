using System;
using System.Collections.Generic;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The network thread of the topology; every topology watchable reports on it.
    /// </summary>
    public interface ITopologyNetwork : IWatchableThread
    {
    }

    /// <summary>
    /// The first topology layer: the product of each device on the network.
    /// </summary>
    public interface ITopology1
    {
        ITopologyNetwork Network { get; }
        IWatchableUnordered<IProxyProduct> Products { get; }
    }

    /// <summary>
    /// A device on the network; Create hands a new proxy of the requested service to the callback
    /// on the network thread, unless the token is cancelled first.
    /// </summary>
    public interface IDevice
    {
        string Udn { get; }
        void Create<T>(Action<T> aCallback, CancellationToken aCancellationToken) where T : IProxy;
    }

    /// <summary>
    /// A service proxy of a device.
    /// </summary>
    public interface IProxy
    {
        IDevice Device { get; }
    }

    /// <summary>
    /// A group of sources on one device of a room, with the services that device offers.
    /// </summary>
    public interface ITopologyGroup
    {
        IDevice Device { get; }
        IEnumerable<string> Attributes { get; }
        IWatchable<ITopologySource> GroupSource { get; }
        bool HasTransport { get; }
        bool HasOAuthService { get; }
        bool HasCredentialsService { get; }
        IWatchable<INeverNull<IProxyOAuth>> OAuthService { get; }
        IWatchable<INeverNull<IProxyCredentials>> CredentialsService { get; }
    }

    /// <summary>
    /// A source of a room; Select makes it the room's current source.
    /// </summary>
    public interface ITopologySource
    {
        uint Index { get; }
        string Name { get; }
        string Type { get; }
        string SystemName { get; }
        bool Visible { get; }
        IDevice Device { get; }
        ITopologyGroup Group { get; }
        void Select();
    }

    /// <summary>
    /// A product registered by a room host, as sent to the registration services.
    /// </summary>
    public interface ITopologyRegistration
    {
        string Room { get; }
        string ProductId { get; }
        string ModelName { get; }
        string ManufacturerName { get; }
        string ProductImageUri { get; }
    }

    /// <summary>
    /// The devices that offer configuration and software update.
    /// </summary>
    public interface ITopologyVolkano
    {
        IWatchableUnordered<IVolkanoDevice> Devices { get; }
    }

    /// <summary>
    /// A configurable, updatable device, running its main software or its fallback.
    /// </summary>
    public interface IVolkanoDevice
    {
        string Udn { get; }
        string MacAddress { get; }
        string ModelName { get; }
        bool IsMain { get; }
        bool IsFallback { get; }
        bool SupportsConfiguration { get; }
        IProxyVolkano ProxyVolkano { get; }
        IProxyProduct ProxyProduct { get; }
        IProxyConfigApp ProxyConfigApp { get; }
        IProxyPrivacy ProxyPrivacy { get; }
        lorbeTor.Topology.Updates.IProxyUpdate ProxyUpdate { get; }
    }
}
