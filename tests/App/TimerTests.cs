/*
 * Drives Poller and SafeTimer with real short delays. One test starts a poller and stops it while
 * a poll is still running; the other cancels a timer and then rearms it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App
{
    public class TimerTests
    {
        [Fact]
        public void PollerPollsUntilStoppedAndCancelsTheRunningPoll()
        {
            int polls = 0;
            var running = new TaskCompletionSource<bool>();
            CancellationToken last = default;
            // Polls 1 and 2 complete at once, while poll 3 returns a task that never completes, so
            // that poll is still running when Stop is called.
            var poller = new Poller(TimeSpan.FromMilliseconds(10), a => new SafeTimer(a), token =>
            {
                last = token;
                return Interlocked.Increment(ref polls) < 3 ? Task.CompletedTask : running.Task;
            });

            poller.Start();
            SpinWait.SpinUntil(() => Volatile.Read(ref polls) == 3, 5000);
            poller.Stop();
            // The pause leaves room for a fourth poll, which would show up in the count if Stop
            // had not halted polling.
            Thread.Sleep(50);

            Assert.Equal(3, polls);
            Assert.True(last.IsCancellationRequested);
            poller.Dispose();
        }

        [Fact]
        public void CancelledOrReplacedTimerDoesNotFire()
        {
            int fired = 0;
            using (var timer = new SafeTimer(() => Interlocked.Increment(ref fired)))
            {
                // FireIn(20) is cancelled, so only the 10 ms rearm fires; the 100 ms sleep
                // outlasts both delays, so a leftover first firing would make fired 2.
                timer.FireIn(20u);
                timer.Cancel();
                timer.FireIn(TimeSpan.FromMilliseconds(10));
                Thread.Sleep(100);
            }

            Assert.Equal(1, fired);
        }
    }
}
