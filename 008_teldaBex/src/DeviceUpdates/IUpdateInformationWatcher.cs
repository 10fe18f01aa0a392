using System;
using CyreTro.Os.App;

namespace teldaBex.DeviceUpdates
{
    /// <summary>
    /// Unknown is the state before any check has run.
    /// </summary>
    public enum EUpdateCheckStatus
    {
        Unknown,
        Checking,
        CheckingFailed,
        UpdateAvailable,
        NoUpdates
    }
    
    /// <summary>
    /// Watches one device's update state; dispose it to stop watching.
    /// </summary>
    public interface IUpdateInformationWatcher : IDisposable
    {
        IWatchable<bool> ExecutorRunning { get; }
        IWatchable<EUpdateCheckStatus> UpdateCheckStatus { get; }
        IWatchable<Model.IUpdateInformation> UpdateInformation { get; }
    }
}
