/*
 * Wraps a REST client so that a request failing with an authentication error is retried once after
 * the access token is refreshed, while other failures are rethrown. The generic and non-generic
 * Execute overloads follow the same path. Disposing the session also disposes the wrapped client,
 * so the session owns it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.CloudPlaylist.Sessions
{
    public class CloudPlaylistSession : IDisposable
    {
        private readonly IRestApi iRestApi;
        /// <summary>
        /// Shared by both overloads; Refresh is called on this same instance before each retry.
        /// </summary>
        private CloudPlaylistAccessToken cloudPlaylistAccessToken;
        public CloudPlaylistSession(IRestApi restApi, CloudPlaylistAccessToken accessToken)
        {
            this.iRestApi = restApi;
            this.cloudPlaylistAccessToken = accessToken;
        }

        public Task<IRestResponse<T>> Execute<T>(IRestRequest request, CancellationToken cancellationToken)
        {
            // The continuation is skipped when the first call is canceled or the token fires, so
            // the returned task then ends canceled instead of retrying.
            return iRestApi.Execute<T>(request, cancellationToken, true)
                .ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        // Only the first inner exception is checked, so an authentication error
                        // that is not first falls through to the rethrow.
                        if (task.Exception.InnerException is RestAuthenticationError)
                        {
                            // Our access token has probably expired, try refreshing and retry.
                            this.cloudPlaylistAccessToken.Refresh();
                            Task<IRestResponse<T>> retryTask = this.iRestApi.Execute<T>(request, cancellationToken, checkResponseStatus: true);
                            // The wait blocks a thread-pool thread (TaskScheduler.Default); a
                            // second failure throws here, faulting the result, so there is only
                            // one retry.
                            retryTask.Wait();                            
                            return retryTask.Result;                            
                        }
                        // Some other exception, just rethrow it.
                        throw task.Exception;
                    }

                    return task.Result;
                }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IRestResponse> Execute(IRestRequest request, CancellationToken cancellationToken)
        {
            return iRestApi.Execute(request, cancellationToken, true).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    if (task.Exception.InnerException is RestAuthenticationError)
                    {
                        // Our access token has probably expired, try refreshing and retry.
                        this.cloudPlaylistAccessToken.Refresh();
                        Task<IRestResponse> retryTask = this.iRestApi.Execute(request, cancellationToken, checkResponseStatus: true);
                        retryTask.Wait();
                        return retryTask.Result;
                    }
                    // Some other exception, just rethrow it.
                    throw task.Exception;
                }

                return task.Result;
            }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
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
                // Runs only on the explicit Dispose path.
                iRestApi.Dispose();
            }
        }
    }
}
