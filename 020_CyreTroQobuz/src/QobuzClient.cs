/*
 * Base class for Qobuz clients: it sends REST requests through the session it is given and builds
 * paged snapshots of list results. Each request is linked both to a client-wide cancellation
 * source and to the caller's token. GetSnapshot fetches the first 50 items once and takes the
 * total from that response. Later reads of up to 50 items from index 0 are served from that stored
 * response, while any other range goes through Read as a new limit/offset request. Dispose cancels
 * requests in flight and disposes the session.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    public abstract class QobuzClient : IQobuzClient, IDisposable
    {
        public const string kQobuzCodec = "qobuz.com";

        protected readonly QobuzSession iQobuzSession;
        protected readonly QobuzRequestFactory requestFactory;

        /// <summary>
        /// Cancelled only in Dispose; every request's token is linked to it, so disposing the
        /// client cancels all pending requests.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource;

        public QobuzClient(QobuzSession aQobuzSession)
        {
            iQobuzSession = aQobuzSession;
            requestFactory = new QobuzRequestFactory();
            iCancellationTokenSource = new CancellationTokenSource();
        }

        public bool IsAuthenticated
        {
            get
            {
                return iQobuzSession.IsAuthenticated;
            }
        }

        internal CancellationToken CancellationToken { get { return iCancellationTokenSource.Token; } }

        /// <summary>
        /// TSource must derive from TDest so that the Cast calls below succeed; the returned task
        /// faults if the first-page request fails.
        /// </summary>
        protected Task<ISnapshot<TDest>> GetSnapshot<TResponse, TSource, TDest>(Func<IRestRequest> aRequestFn,
                                                                                Func<TResponse, DeserializableFragment<TSource>> aPropertyAccessor,
                                                                                CancellationToken aCancellationToken)
            where TResponse : class, new()
            where TSource : TDest
        {
            /// Request a snapshot of 50 tracks, so that if we later receive a request with an identical index, we can
            /// return the snapshot content from cache rather than requering the server when index == 0.
            var request = aRequestFn();
            // This 50 must match the 50u check in the fetch delegate below, or reads served from
            // the stored page could return fewer items than asked for.
            request.AddQueryString("limit", 50u);
            request.AddQueryString("offset", 0u);

            return ExecuteRequest<TResponse>(request, aCancellationToken).
                ContinueWith(task =>
                {
                    // Rethrowing makes the returned snapshot task fault, with the original error
                    // wrapped in an AggregateException.
                    if (task.IsFaulted)
                    { throw task.Exception; }

                    // The fetch delegate captures the completed task, so the first page stays
                    // available for every later read. Example: index 0, count 20 returns the first
                    // 20 stored items with no request; index 0, count 60 or index 10, count 5
                    // calls Read.
                    return (ISnapshot<TDest>)new Snapshot<TSource, TDest>(aPropertyAccessor(task.Result.Data).Total,
                                                        (aIndex, aCount, aClientCancellationToken, aCallback, aErrorCallback, aModifiedCallback) =>
                    {
                        /// Return manually if we have a request for the first N elements.
                        if (aIndex == 0 && aCount <= 50u)
                        {
                            var items = aPropertyAccessor(task.Result.Data).Items.Cast<TDest>().Take((int)aCount).ToList();
                            aCallback(new Fragment<TDest>(aIndex, items));
                        }
                        else
                        {
                            Read(aRequestFn, aIndex, aCount, aClientCancellationToken,
                                    aCallback, aErrorCallback, aModifiedCallback, aPropertyAccessor);
                        }

                    });
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        protected Task<IRestResponse<T>> ExecuteRequest<T>(IRestRequest request, CancellationToken aCancellationToken) where T : new()
        {
            // The linked source is disposed once the request task completes, whatever its outcome.
            CancellationTokenSource tokenSource = CreateLinkedSourceForRequest(aCancellationToken);

            var task = iQobuzSession.Execute<T>(request, tokenSource.Token);
            task.ContinueWith(_ => tokenSource.Dispose());

            return task;
        }

        protected Task<IRestResponse> ExecuteRequest(IRestRequest request, CancellationToken aCancellationToken)
        {
            CancellationTokenSource tokenSource = CreateLinkedSourceForRequest(aCancellationToken);
            var task = iQobuzSession.Execute(request, tokenSource.Token);
            task.ContinueWith(_ => tokenSource.Dispose());
            return task;
        }

        private void Read<TResponse, TSource, TDest>(Func<IRestRequest> aRequestFn,
                                                     uint aIndex, uint aCount,
                                                     CancellationToken aCancellationToken,
                                                     Action<IFragment<TDest>> aCallback,
                                                     Action<Exception> aErrorCallback,
                                                     Action aModifiedCallback,
                                                     Func<TResponse, DeserializableFragment<TSource>> aPropertyAccessor)
            where TResponse : class, new()
            where TSource : TDest
        {
            var request = aRequestFn();
            request.AddQueryString("limit", aCount);
            request.AddQueryString("offset", aIndex);

            ExecuteRequest<TResponse>(request, aCancellationToken).
            ContinueWith(task =>
            {
                try
                {
                    // task.Result throws an AggregateException if the request faulted, which is
                    // caught below. If the request was cancelled, this continuation does not run
                    // (NotOnCanceled), so neither callback is called.
                    var fragment = aPropertyAccessor(task.Result.Data).Items;
                    var items = fragment.Cast<TDest>().ToList();
                    aCallback(new Fragment<TDest>(aIndex, items));
                }
                catch (AggregateException ae)
                {
                    // Handle marks every inner exception as handled, so nothing is rethrown; the
                    // error callback receives only the first inner exception.
                    ae.Handle((e) => true);
                    aErrorCallback(task.Exception.InnerException);
                }
            },
            aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        private CancellationTokenSource CreateLinkedSourceForRequest(CancellationToken providedToken)
        {
            // Once the client has been cancelled, a pre-cancelled token is linked instead, so any
            // new request starts out cancelled.
            var cancellationToken = iCancellationTokenSource.IsCancellationRequested
                ? new CancellationToken(true)
                : iCancellationTokenSource.Token;

            // The linked source is cancelled when either the client token or the caller's token is
            // cancelled.
            return CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, providedToken);
        }

        #region IDisposable Members and Helpers

        /// Call to cancel any operations that are in progress.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false, nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource.Dispose();

                iQobuzSession.Dispose();
            }
        }

        #endregion IDisposable Members and Helpers

        /// <summary>
        /// Subclasses can call this to throw UnauthenticatedSessionException when the session
        /// reports it is not authenticated.
        /// </summary>
        protected void CheckAuthentication()
        {
            if (!iQobuzSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }
        }
    }
}
