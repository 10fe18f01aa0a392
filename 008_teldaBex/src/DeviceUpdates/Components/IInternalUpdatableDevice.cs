/*
 * Declares the update outcome enum, then an internal device contract that adds a proxy update
 * handle and a timed boot into the other mode to the public updatable device.
 */
using System;
using System.Threading.Tasks;
using teldaBex.Common;
using lorbeTor.Topology.Updates;

namespace teldaBex.DeviceUpdates.Components
{
    public enum EUpdateStatus
    {
        /// <summary>
        /// Timeout is the first member, so default(EUpdateStatus) is Timeout, not Success.
        /// </summary>
        Timeout,
        Failure,
        TemporarilyUnavailable,
        Success
    }
}

namespace teldaBex.DeviceUpdates
{
    internal interface IInternalUpdatableDevice : IUpdatableDevice, IProduct
    {
        IProxyUpdate ProxyUpdate { get; }
        Task<bool> BootIntoOtherMode(TimeSpan waitTimeout);
    }
}
