/*
 * Bridges a credentials subscription to the streaming authenticator interface. Login reads the
 * current password credentials on the watchable thread and checks that they are usable. It then
 * calls the subscription's Login the first time and ReLogin afterwards, completing a
 * TaskCompletionSource with the data and the returned string. Logout schedules Clear on the same
 * thread and blocks a thread-pool thread until Clear finishes or the token is cancelled. The
 * first-login flag is only read and written inside work scheduled on the watchable thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public class CredentialsSubscriptionAuthenticator : IStreamingServiceAuthenticator<CredentialsLoginResult>
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly ICredentialsServiceSubscription iCredentialsSubscription;
        private bool iFirstLogin;

        public CredentialsSubscriptionAuthenticator(IWatchableThread aWatchableThread, ICredentialsServiceSubscription aCredentialsSubscription)
        {
            iWatchableThread = aWatchableThread;
            iCredentialsSubscription = aCredentialsSubscription;
            iFirstLogin = true;
        }

        public Task<CredentialsLoginResult> Login(CancellationToken aCancellationToken)
        {
            var tcs = new TaskCompletionSource<CredentialsLoginResult>();

            // Cancelling the token completes the returned task as cancelled, even while work is
            // still queued. Every other completion path disposes this registration first, so the
            // registration cannot try to complete the source a second time.
            var tokenWatcher = aCancellationToken.Register(() =>
            {
                tcs.SetCanceled();
            });

            iWatchableThread.Schedule(() =>
            {
                // The registration has already completed the task as cancelled, so no further work
                // is done.
                if (aCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                var credentials = iCredentialsSubscription.Credentials.Value;
                // The cast below assumes that Password-typed credentials implement
                // IPasswordCredentials.
                Do.Assert(credentials.Type == ECredentialsType.Password, "Invalid credentials type given.");

                var passwordCredentials = credentials as IPasswordCredentials;
                if (!passwordCredentials.Available || !passwordCredentials.Enabled || string.IsNullOrEmpty(passwordCredentials.Data))
                {
                    tokenWatcher.Dispose();
                    tcs.SetException(new InvalidCredentialsException(
                        string.Format("Login with invalid credentials (available:{0}, enabled:{1}, data present:{2}).",
                            passwordCredentials.Available, passwordCredentials.Enabled,
                            !string.IsNullOrEmpty(passwordCredentials.Data))));

                    return;
                }

                var result = new CredentialsLoginResult
                {
                    Data = passwordCredentials.Data
                };

                Func<Task<string>> loginFunc = () => iCredentialsSubscription.ReLogin();

                // The flag is cleared before the call is made, so even a failed first login makes
                // every later call use ReLogin.
                if (iFirstLogin)
                {
                    iFirstLogin = false;
                    loginFunc = () => iCredentialsSubscription.Login();
                }

                // The continuation is tied to the caller's token, so after cancellation it is
                // skipped and the registration alone completes the task.
                loginFunc()
                    .ContinueWith((t) =>
                    {
                        if (aCancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        if (t.IsCanceled)
                        {
                            tokenWatcher.Dispose();
                            tcs.SetCanceled();
                        }
                        else if (!t.IsFaulted)
                        {
                            result.LoginResult = t.Result;
                            tokenWatcher.Dispose();
                            tcs.SetResult(result);
                        }
                        else
                        {
                            tokenWatcher.Dispose();
                            // Passes on the first inner exception rather than the
                            // AggregateException wrapper.
                            tcs.SetException(t.Exception.InnerException);
                        }
                    }, aCancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
            });

            return tcs.Task;
        }

        public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
        {
            return Task.Run(() =>
            {
                // The work runs on a thread-pool thread, so this thread can block on the event
                // while Clear completes via the watchable thread.
                var waitHandle = new ManualResetEvent(false);
                Exception error = null;

                iWatchableThread.Schedule(() =>
                {
                    if (aCancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    iCredentialsSubscription.Clear().ContinueWith((t) =>
                    {
                        if (t.IsFaulted)
                        {
                            error = t.Exception.InnerException;
                        }
                        else if (t.IsCanceled)
                        {
                            // A cancelled Clear is stored as an error, so the caller receives a
                            // TaskCanceledException.
                            error = new TaskCanceledException();
                        }

                        waitHandle.Set();
                    }, aCancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
                });

                // Returns as soon as Clear reports back or the token is cancelled, whichever
                // happens first.
                WaitHandle.WaitAny(new[] { waitHandle, aCancellationToken.WaitHandle });
                if (error != null)
                {
                    throw error;
                }

                // This is also reached when cancellation woke the wait before Clear had reported.
                if (aCancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }
            }, aCancellationToken);
        }
    }
}
