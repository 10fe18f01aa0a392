using System;
using System.Collections.Concurrent;
using System.Threading;
using CyreTro.Os.App;

namespace Tests.EndpointSupport
{
    /// <summary>Test watchable thread: one background thread running scheduled work in order.</summary>
    public sealed class TestThread : IWatchableThread, IDisposable
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private volatile bool disposed;

        public TestThread()
        {
            thread = new Thread(() => { foreach (var action in queue.GetConsumingEnumerable()) if (!disposed) action(); }) { IsBackground = true };
            thread.Start();
        }

        public void Assert() => Xunit.Assert.Equal(thread, Thread.CurrentThread);

        public void Schedule(Action aAction) => queue.Add(aAction);

        public void Execute(Action aAction)
        {
            if (Thread.CurrentThread == thread) { aAction(); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                queue.Add(() => { try { aAction(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw error;
            }
        }

        // Work still queued when the thread is disposed is dropped, as the objects it was for are gone.
        public void Dispose()
        {
            disposed = true;
            queue.CompleteAdding();
        }
    }
}
