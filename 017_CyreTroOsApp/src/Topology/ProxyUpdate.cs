using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace lorbeTor.Topology.Updates
{
    /// <summary>
    /// Proxy for the software update service of a device: V1 runs Apply/Recover and reports through
    /// executor and software status, V2 (SupportsV2) returns a job id whose progress JobStatus lists.
    /// A refused action faults with CyreTro.Net.ControlPoint.ProxyError (803: boot into the other mode first, 804: temporarily unavailable).
    /// </summary>
    public interface IProxyUpdate : IProxy, IDisposable
    {
        bool SupportsV2 { get; }
        IWatchable<ISoftwareStatus> SoftwareStatus { get; }
        IWatchable<IExecutorStatus> ExecutorStatus { get; }
        IWatchable<IJobStatus> JobStatus { get; }

        Task Apply();
        Task Recover();
        Task<uint> Apply2();
        Task<uint> Recover2();
    }

    public enum ESoftwareStatus
    {
        Unknown,
        Checking,
        Check_Failed,
        Updates_Available,
        No_Updates
    }

    public enum EExecutorStatus
    {
        Idle,
        Updating,
        Success,
        Error
    }

    public enum EJobStatus
    {
        eJobStatusOpen,
        eJobStatusClosed
    }

    public enum EJobOutcome
    {
        eJobOutcomeNone,
        eJobOutcomeSuccess,
        eJobOutcomeCancelled,
        eJobOutcomeFailure
    }

    /// <summary>
    /// What the device knows about its software; UpdateInfo is set when updates are available.
    /// </summary>
    public interface ISoftwareStatus
    {
        ESoftwareStatus Status { get; }
        UpdateInfo UpdateInfo { get; }
    }

    public interface IExecutorStatus
    {
        EExecutorStatus Status { get; }
    }

    public interface IJobStatus
    {
        IEnumerable<JobStatusDetails> Jobs { get; }
    }

    /// <summary>
    /// The available updates, latest first, and the per-component (Exakt) updates.
    /// </summary>
    public class UpdateInfo
    {
        public IEnumerable<UpdateDetails> Updates { get; set; }
        public IEnumerable<ExaktUpdateDetails> ExaktUpdates { get; set; }
    }

    public class UpdateDetails
    {
        public string Version { get; set; }
        public string Date { get; set; }
    }

    public class ExaktUpdateDetails
    {
        public string DeviceId { get; set; }
        public string Version { get; set; }
        public string UpdateType { get; set; }
    }

    /// <summary>
    /// One V2 job; Message while open, Outcome and CloseMessage once closed.
    /// </summary>
    public class JobStatusDetails
    {
        public uint Id { get; set; }
        public EJobStatus Status { get; set; }
        public EJobOutcome Outcome { get; set; }
        public string Message { get; set; }
        public string CloseMessage { get; set; }
    }
}
