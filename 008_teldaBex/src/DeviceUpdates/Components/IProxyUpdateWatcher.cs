/*
 * Internal watcher over a device's update proxy: a version number, a change event, job, executor
 * and software status, and a cancellable wait that yields the proxy.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using lorbeTor.Topology.Updates;

namespace teldaBex.DeviceUpdates.Components
{
    internal interface IProxyUpdateWatcher
    {
        int ProxyVersion { get; }

        event EventHandler<EventArgs> EventChanged;

        IJobStatus JobStatus { get; }
        IExecutorStatus ExecutorStatus { get; }
        ISoftwareStatus SoftwareStatus { get; }

        Task<IProxyUpdate> WaitForProxy(CancellationToken token);
    }
}
