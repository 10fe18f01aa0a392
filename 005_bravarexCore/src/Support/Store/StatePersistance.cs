/*
 * Saves the application state as JSON in a file under the data path and restores it at startup.
 * When enabled, the constructor opens the file on a background task. LoadPreviousState waits for
 * that task and fills PendingState from the file, from the fallback settings, or with a fresh
 * AppState. After Subscribe, each store change records the latest state under a lock and signals a
 * moderator that calls SaveState, which queues a write after the file task. Dispose cancels writes
 * not yet started and drops the subscription and moderator.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyreTro.Os.App;
using CyreTro.Xen;


using bravarex.Core.Settings.Application;

namespace bravarex.Core.Support.Store
{
    internal class StatePersistance : IDisposable
    {
        /// <summary>
        /// Default timeout passed to ModeratorWaitUntilQuiet together with SaveState.
        /// </summary>
        private const uint kModeratorTimeout = 500;
        private const string kStateFilename = "appState.json";

        private readonly meldaTo.ILog log;
        private readonly bool enabled;
        private readonly string dataPath;

        /// <summary>
        /// Guards pendingState. currentLock separately guards currentState, which the store
        /// callback writes and SaveState reads on a pool thread.
        /// </summary>
        private readonly object pendingLock;

        private readonly object currentLock;

        /// <summary>
        /// Created only when enabled, so it stays null otherwise and every use sits behind an
        /// enabled check. Its result is null if the file could not be opened.
        /// </summary>
        private Task<IFile> stateFileLoader;
        private IModerator moderator;
        private AppState currentState;
        private AppState pendingState;
        private IDisposable storeSubscription;
        private System.Threading.CancellationTokenSource cancellationTokenSource;

        public StatePersistance(
            meldaTo.ILog log,
            IFileSystem fileSystem,
            string appRoot,
            string dataRoot,
            bool enabled,
            uint moderationTimeout = kModeratorTimeout
        )
        {
            this.log = log;
            this.currentLock = new object();
            this.pendingLock = new object();
            this.dataPath = fileSystem.Combine(appRoot, dataRoot);
            this.enabled = enabled;
            this.PendingState = null;

            if (this.enabled)
            {
                // Run file construction on another thread.
                // For Android particularly we need to do IO
                // operations on a separate thread.
                this.stateFileLoader = Task.Run(async () =>
                {
                    try
                    {
                        var folder = await fileSystem.GetFolderFromPathAsync(dataPath);
                        return await folder.CreateFileAsync(
                            fileSystem.Combine(dataPath, kStateFilename),
                            EFileSystemCollisionOption.OpenOrCreate
                        );
                    }
                    catch (Exception e)
                    {
                        this.log.With(nameof(StatePersistance), "ctr")
                            .Write("Failed to create state file.", e);
                        // Returning null lets LoadPreviousState and SaveState treat a missing file
                        // as a no-op through their null checks.
                        return null;
                    }
                });
            }

            // Its token goes to every save continuation, so Dispose can stop the ones that have
            // not begun.
            this.cancellationTokenSource = new System.Threading.CancellationTokenSource();

            this.moderator = new ModeratorWaitUntilQuiet(
                moderationTimeout,
                SaveState
            );
        }

        public AppState PendingState
        {
            get
            {
                lock (this.pendingLock)
                {
                    return this.pendingState;
                }
            }
            private set
            {
                lock (this.pendingLock)
                {
                    this.pendingState = value;
                }
            }
        }

        /// <summary>
        /// Saving happens only after this is called, because until then the moderator is never
        /// signalled.
        /// </summary>
        public void Subscribe(Redux.IStore<AppState> store)
        {
            this.storeSubscription = store.WhenStateChanged.Subscribe(changeArgs =>
            {
                lock (this.currentLock)
                {
                    this.currentState = changeArgs.ResultingState;
                }
                // Signalled after the lock is released. SaveState serialises whatever state is
                // latest when it runs, not necessarily this one.
                this.moderator.Signal();
            });
        }

        /// <summary>
        /// Returns whether persistence is enabled, not whether the file was read; when enabled it
        /// returns true even after falling back. It blocks the caller until the file task finishes.
        /// </summary>
        public bool LoadPreviousState(IBravarexSettings fallbackSettings)
        {
            if (this.enabled)
            {
                string json = null;
                var file = this.stateFileLoader.Result;

                try
                {
                    // If the file is null because creation failed, json stays null and control
                    // falls through to the fallback.
                    json = file?.ReadAllTextAsync().Result;
                }
                catch (Exception e)
                {
                    this.log.With(nameof(StatePersistance), nameof(LoadPreviousState))
                        .Write("Failed to read contents from state file.", e);
                }

                if (!string.IsNullOrEmpty(json))
                {
                    // An empty file and JSON that FromJson rejects both end in the fallback below.
                    if (AppState.FromJson(out AppState state, json, this.log.With(nameof(StatePersistance), nameof(LoadPreviousState))))
                    {
                        this.PendingState = state;
                        return true;
                    }
                }

                this.log.With(nameof(StatePersistance), nameof(LoadPreviousState))
                    .Write("Failed to load previous store file. Will attempt to create from fallback settings file...");

                // Uses the settings converted by ToAppState first, then an empty AppState when
                // there are no settings or the conversion gives null.
                this.PendingState = fallbackSettings?.ToAppState() ?? new AppState();
                return true;
            }

            this.PendingState = new AppState();
            return false;
        }

        private void SaveState()
        {
            if (this.enabled)
            {
                // Each call queues its own continuation on the file task. It runs once that task
                // has finished, or at once if it already has.
                this.stateFileLoader.ContinueWith(t =>
                {
                    if (t.Result != null)
                    {
                        string json = null;
                        lock (this.currentLock)
                        {
                            if (this.currentState != null)
                            {
                                // Serialised while the lock is held, so the callback cannot
                                // replace currentState mid-read. The slower file write happens
                                // after the lock is released.
                                json = this.currentState.ToJson(Formatting.None, this.log.With(nameof(StatePersistance), nameof(SaveState)));
                            }
                        }
                        if (!string.IsNullOrEmpty(json))
                        {
                            try
                            {
                                // Blocks this pool thread until the write ends, so any failure is
                                // caught and logged here.
                                t.Result.WriteAllTextAsync(json).Wait();
                            }
                            catch (Exception e)
                            {
                                this.log.With(nameof(StatePersistance), nameof(SaveState))
                                    .Write("Failed to save json appstate to file.", e);
                            }
                        }
                    }
                }, this.cancellationTokenSource.Token);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling first skips save continuations not yet started; a write already
                // running is not interrupted.
                this.cancellationTokenSource?.Cancel();
                this.cancellationTokenSource?.Dispose();
                this.cancellationTokenSource = null;

                this.storeSubscription?.Dispose();
                this.storeSubscription = null;

                this.moderator?.Dispose();
                this.moderator = null;
            }
        }

        /// <summary>
        /// The only way outside this class to set PendingState, whose setter is private.
        /// </summary>
        internal void SetPending(AppState pendingState)
        {
            this.PendingState = pendingState;
        }
    }
}
