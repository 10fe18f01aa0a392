/*
 * Polls an OAuth login handler with a device code until it reports completion or failure, waiting
 * between attempts and lengthening the wait whenever the handler asks it to slow down. Dispose
 * cancels a token source that both stops the loop and is passed to each poll.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public class LifPoller : IDisposable
    {
        private const int kInitialRateMilliseconds = 1000;
        private static int kSlowDownIncrement = 1000;

        private readonly IOAuthLoginHandler handler;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly int initialRate;

        public LifPoller(IOAuthLoginHandler handler, int initialRate = kInitialRateMilliseconds)
        {
            this.handler = handler;
            this.cancellationTokenSource = new CancellationTokenSource();
            this.initialRate = initialRate;
        }

        /// <summary>
        /// Example with the default rate: waits are 1000 ms, then after one SlowDown 2000 ms, after
        /// a second 3000 ms; the added time is kept for all later waits.
        /// </summary>
        public async Task<OAuthToken> Poll(string deviceCode)
        {
            var sleepTimespan = this.initialRate;

            while (!this.cancellationTokenSource.IsCancellationRequested)
            {
                var (instructions, token) = await this.handler.PollForToken(deviceCode, this.cancellationTokenSource.Token);

                switch (instructions)
                {
                    case OAuth.EPollingInstruction.Complete:
                        return token;
                    case OAuth.EPollingInstruction.Failed:
                        throw new LifPollerException();
                    case OAuth.EPollingInstruction.SlowDown:
                        sleepTimespan += kSlowDownIncrement;
                        break;
                    // Any other instruction, such as still pending, keeps the current wait and
                    // polls again.
                    default:
                        break;
                }

                // The delay is not given the cancellation token, so a Dispose during the wait is
                // only seen at the next loop check.
                await this.Sleep(sleepTimespan);
            }

            // Reached only after Dispose has cancelled the token source.
            throw new OperationCanceledException();
        }

        /// <summary>
        /// Virtual so a subclass can replace the real delay, for example to run the loop without
        /// waiting.
        /// </summary>
        protected virtual Task Sleep(int milliseconds)
        {
            return Task.Delay(milliseconds);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
            }
        }
    }
}
