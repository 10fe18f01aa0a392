/*
 * Each request gets the current credentials stamped on it, and a request that fails with a
 * RestAuthenticationError is retried once after a fresh login. Both Execute overloads go through
 * ExecuteWithReauthentication. It calls AppendParameters, sends the request, and on an
 * authentication fault calls ReAuthenticate, stamps the request again and resends it. iLock guards
 * iCredentials and the login in flight, so requests refused together wait on one Login call and
 * every later request picks up the new token. The result of the second send is returned as it is.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    /// <summary>
    /// The signed-in session a TidalClient sends its requests through: each request carries the user's token and country
    /// code; a request the service refuses as unauthorised logs in again through the authenticator (which gives a fresh
    /// token) and is sent once more.
    /// </summary>
    public class TidalSession : IStreamingServiceSession, IDisposable
    {
        /// <summary>
        /// These are the three parameter ids AppendParameters owns. It removes any of them before
        /// adding fresh ones, so a retried request carries only the current values.
        /// </summary>
        private const string kAuthorizationHeader = "Authorization";
        private const string kSessionIdHeader = "X-Tidal-SessionId";
        private const string kCountryCode = "countryCode";

        private readonly IRestApi iRestApi;
        private readonly IStreamingServiceAuthenticator<TidalCredentials> iAuthenticator;
        private readonly object iLock = new object();
        private TidalCredentials iCredentials;
        /// <summary>
        /// The login in flight, or null when none is running; it is set and cleared only under
        /// iLock.
        /// </summary>
        private Task<TidalCredentials> iReauthenticateTask;

        public TidalSession(IRestApi aRestApi, TidalCredentials aCredentials, IStreamingServiceAuthenticator<TidalCredentials> aAuthenticator)
        {
            iRestApi = aRestApi;
            iCredentials = aCredentials;
            iAuthenticator = aAuthenticator;
        }

        /// <summary>
        /// Read under iLock, the same lock ReAuthenticate takes to replace iCredentials.
        /// </summary>
        public bool IsAuthenticated { get { lock (iLock) { return iCredentials.IsAuthenticated; } } }

        public string UserId { get { lock (iLock) { return iCredentials.UserId; } } }

        public Task<IRestResponse<T>> Execute<T>(IRestRequest aRequest, CancellationToken aCancellationToken)
        {
            // The request is wrapped in a closure so the retry can send the same request object
            // again after its parameters are rewritten.
            return ExecuteWithReauthentication(() => iRestApi.Execute<T>(aRequest, aCancellationToken), aRequest, aCancellationToken);
        }

        public Task<IRestResponse> Execute(IRestRequest aRequest, CancellationToken aCancellationToken)
        {
            return ExecuteWithReauthentication(() => iRestApi.Execute(aRequest, aCancellationToken), aRequest, aCancellationToken);
        }

        /// <summary>
        /// Generic over the task's result so the typed and untyped responses share one retry path.
        /// </summary>
        private Task<T> ExecuteWithReauthentication<T>(Func<Task<T>> aExecute, IRestRequest aRequest, CancellationToken aCancellationToken)
        {
            // Stamping happens before the first send as well as before the retry.
            AppendParameters(aRequest);
            // NotOnCanceled skips the continuation when the first send is cancelled or
            // aCancellationToken fires, and Unwrap then gives a cancelled task. Otherwise Unwrap
            // flattens the Task<Task<T>> into the inner send's task.
            return aExecute().ContinueWith(aTask =>
            {
                // GetBaseException unwraps the AggregateException. Only a RestAuthenticationError
                // starts a login; a success or any other fault is handed back unchanged as aTask.
                if (aTask.IsFaulted && aTask.Exception.GetBaseException() is RestAuthenticationError)
                {
                    // Blocks this thread-pool continuation until the login ends. If Login fails,
                    // its exception leaves the continuation and the returned task faults with it.
                    ReAuthenticate(aCancellationToken);
                    AppendParameters(aRequest);
                    // The retry's outcome, fault included, is final; it is not checked again.
                    return aExecute();
                }
                return aTask;
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap();
        }

        /// <summary>
        /// Concurrent requests refused at the same time share one login.
        /// </summary>
        private void ReAuthenticate(CancellationToken aCancellationToken)
        {
            Task<TidalCredentials> task;
            lock (iLock)
            {
                // The ?? reuses a login that is already running, so two requests refused at once
                // start only one Login and both wait on it.
                iReauthenticateTask = iReauthenticateTask ?? iAuthenticator.Login(aCancellationToken);
                task = iReauthenticateTask;
            }
            try
            {
                // .Result blocks and throws an AggregateException if the login failed, in which
                // case iCredentials keeps its old value.
                var credentials = task.Result;
                lock (iLock) { iCredentials = credentials; }
            }
            finally
            {
                lock (iLock)
                {
                    // Only the waiter whose task is still stored clears it. A slow waiter on an
                    // old login thus cannot wipe a newer login that another thread has started.
                    if (iReauthenticateTask == task) iReauthenticateTask = null;
                }
            }
        }

        private void AppendParameters(IRestRequest aRequest)
        {
            // ToList copies the matches so that removing them does not change the collection being
            // enumerated.
            foreach (var parameter in aRequest.Parameters.Where(p => p.Id == kAuthorizationHeader || p.Id == kSessionIdHeader || p.Id == kCountryCode).ToList())
            {
                aRequest.RemoveRequestParameter(parameter);
            }
            lock (iLock)
            {
                // Signed out, the request goes with no token and no country code, since the old
                // ones were already removed.
                if (!iCredentials.IsAuthenticated) return;
                // An OAuth token is sent as "Bearer <token>" in Authorization; any other token
                // type is sent in the session id header.
                if (iCredentials.TokenType == ETidalCredentialType.OAuthToken)
                {
                    aRequest.AddHeader(kAuthorizationHeader, "Bearer " + iCredentials.AccessToken);
                }
                else
                {
                    aRequest.AddHeader(kSessionIdHeader, iCredentials.AccessToken);
                }
                // An empty or null country code adds no query parameter.
                if (!string.IsNullOrEmpty(iCredentials.CountryCode))
                {
                    aRequest.AddQueryString(kCountryCode, iCredentials.CountryCode);
                }
            }
        }

        public void Dispose()
        {
            // Disposes the REST API passed to the constructor, so the session owns it.
            iRestApi.Dispose();
        }
    }
}
