/*
 * Turns the status reports of a proxy update watcher into one final EUpdateStatus for a single
 * update run. It subscribes to the watchdog and to EventChanged, and checks once right away in
 * case the outcome is already visible. A V2 job is followed by its id through JobStatus, anything
 * else through the executor and software statuses. Whichever comes first, a final status or a
 * watchdog timeout, is reported to the callback, and later outcomes are dropped. Dispose only
 * unsubscribes.
 */
namespace teldaBex.DeviceUpdates.Components
{
    using meldaTo;
    using lorbeTor.Topology.Updates;
    using CyreTro.Os.App;
    using System;
    using System.Linq;

    internal class UpdateProgressWatcher : IDisposable
    {
        private readonly ILog log;
        private readonly object lockObj;
        private readonly IWatchdog watchdog;
        private readonly bool succeedIfOnLatest;
        private readonly Action<EUpdateStatus> callback;
        private readonly Action<string> jobMessageCallback;
        private readonly IProxyUpdateWatcher proxyUpdateWatcher;
        /// <summary>
        /// -1 marks a V1 run with no job id; any other value selects the V2 path when the proxy
        /// supports it.
        /// </summary>
        private int jobId;
        /// <summary>
        /// Set once the callback has fired; guarded by lockObj.
        /// </summary>
        private bool calledBack;

        public UpdateProgressWatcher(IWatchdog watchdog, bool succeedIfOnLatest, IProxyUpdateWatcher proxyUpdateWatcher, Action<EUpdateStatus> callback, Action<string> jobMessageCallback, int jobId, ILog log)
        {
            this.log = log;
            this.jobId = jobId;
            this.watchdog = watchdog;
            this.callback = callback;
            this.jobMessageCallback = jobMessageCallback;
            this.succeedIfOnLatest = succeedIfOnLatest;
            this.proxyUpdateWatcher = proxyUpdateWatcher;
            this.lockObj = new object();

            string jobType = (this.jobId == -1) ? "v1" : "v2";
            this.log.With(nameof(UpdateProgressWatcher), "ctr").Write($"Job Id: {this.jobId} (Version: {jobType}");

            this.watchdog.Elapsed += this.WatchdogElapsed;
            this.proxyUpdateWatcher.EventChanged += this.StatusChanged;

            // The state may already be final before any event arrives, so it is evaluated once
            // here; this can invoke the callback from inside the constructor.
            this.CheckStatus();
        }

        /// <summary>
        /// Forwards only the first status. The flag is tested and set under the lock, but the
        /// callback runs outside it; e.g. a Timeout arriving after Success is ignored.
        /// </summary>
        private void Callback(EUpdateStatus status)
        {
            var ok = false;
            lock (this.lockObj)
            {
                ok = this.calledBack;
                if (!this.calledBack)
                {
                    this.calledBack = true;
                }
            }
            if (!ok)
            {
                this.callback(status);
            }
        }

        private void WatchdogElapsed(object sender, EventArgs e)
        {
            this.Callback(EUpdateStatus.Timeout);
        }

        public void StatusChanged(object sender, EventArgs args)
        {
            // Reports activity to the watchdog on every status event, before evaluating the new
            // state.
            this.watchdog.NotifyAlive();

            this.CheckStatus();
        }

        /// <summary>
        /// Each property is read separately under the watcher's own lock, so the four values may
        /// come from different moments.
        /// </summary>
        private void CheckStatus()
        {
            IJobStatus jobStatus = this.proxyUpdateWatcher.JobStatus;
            IExecutorStatus executeStatus = this.proxyUpdateWatcher.ExecutorStatus;
            ISoftwareStatus softStatus = this.proxyUpdateWatcher.SoftwareStatus;
            var proxyVersion = this.proxyUpdateWatcher.ProxyVersion;

            // V2 needs both a job id and a proxy reporting version 2; otherwise the V1 rules
            // apply, including when no proxy is present (version 0).
            if (this.jobId != -1 && proxyVersion > 1)
            {
                // SingleOrDefault throws if two jobs share the id; with no match or no job status
                // nothing happens until a later event.
                JobStatusDetails jobDetails = jobStatus?.Jobs.SingleOrDefault(j => j.Id == this.jobId);

                if (jobDetails != null)
                {
                    if (jobDetails.Status == EJobStatus.eJobStatusClosed)
                    {
                        this.log.With("UpdateWorker", "CheckStatus")
                            .Write($"Updater V2 has finished: [Id: {jobDetails.Id}] [Outcome: {jobDetails.Outcome}] [CloseMsg: {jobDetails.CloseMessage}]");

                        this.jobMessageCallback?.Invoke(jobDetails.CloseMessage);

                        switch (jobDetails.Outcome)
                        {
                            // A cancelled job counts as success; every other outcome is a failure.
                            case EJobOutcome.eJobOutcomeSuccess:
                            case EJobOutcome.eJobOutcomeCancelled:
                                this.Callback(EUpdateStatus.Success);
                                break;
                            default:
                                this.Callback(EUpdateStatus.Failure);
                                break;
                        }
                    }
                    else
                    {
                        // Job still open: only its progress message is forwarded.
                        this.jobMessageCallback?.Invoke(jobDetails.Message);
                    }
                }
            }
            else
            {
                // Sent on every V1 check, before any final message.
                this.jobMessageCallback?.Invoke("Updating...");

                // Executor Error or Success is final. With neither, a No_Updates software status
                // ends the run as success only when succeedIfOnLatest is set; anything else keeps
                // waiting.
                if ((executeStatus != null) && (executeStatus.Status == EExecutorStatus.Error))
                {
                    this.log.With(nameof(UpdateProgressWatcher), "CheckStatus").Write("Updater V1 has finished with status error.");
                    this.jobMessageCallback?.Invoke("Update finished with error.");
                    this.Callback(EUpdateStatus.Failure);
                }
                else if ((executeStatus != null) && (executeStatus.Status == EExecutorStatus.Success))
                {
                    this.log.With(nameof(UpdateProgressWatcher), "CheckStatus").Write("Updater V1 has finished with status success!");
                    this.jobMessageCallback?.Invoke("Update finished successfully.");
                    this.Callback(EUpdateStatus.Success);
                }
                else if ((softStatus != null) && (softStatus.Status == ESoftwareStatus.No_Updates) && this.succeedIfOnLatest)
                {
                    this.jobMessageCallback?.Invoke("Update finished successfully.");
                    this.Callback(EUpdateStatus.Success);
                }
            }
        }

        /// <summary>
        /// Detaches from both event sources; the callback flag is left as it is.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.watchdog.Elapsed -= this.WatchdogElapsed;
                this.proxyUpdateWatcher.EventChanged -= this.StatusChanged;
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
