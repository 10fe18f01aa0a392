/*
 * Wraps a REST API so that every request carries the application id and, when signed in, the user
 * token as query parameters. Each of the three execute methods stamps the request, sends it and,
 * on an authentication failure, logs in again through the authenticator and resends the request
 * once. The two non-generic methods also do this after a NotFoundError on a URL beginning with
 * "sessions". Concurrent failures share a single login task held in iReauthenticateTask, and its
 * result replaces iCredentials; both fields are read and written under iLock. The session owns the
 * REST API and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    public class QobuzSession : IStreamingServiceSession
    {
        private readonly IRestApi iRestApi;
        /// <summary>
        /// Guards iCredentials and iReauthenticateTask against concurrent requests and
        /// re-authentication.
        /// </summary>
        private readonly object iLock;
        private readonly IStreamingServiceAuthenticator<QobuzCredentials> iAuthenticator;
        /// <summary>
        /// The login shared by all callers that are re-authenticating at once; null when no login
        /// is running.
        /// </summary>
        private Task<QobuzCredentials> iReauthenticateTask;
        private QobuzCredentials iCredentials;
        private readonly string iApplicationToken;

        public QobuzSession(IRestApi aRestApi, string aApplicationToken, QobuzCredentials aCredentials, IStreamingServiceAuthenticator<QobuzCredentials> aAuthenticator)
        {
            iApplicationToken = aApplicationToken;
            iRestApi = aRestApi;
            iAuthenticator = aAuthenticator;
            iCredentials = aCredentials;
            iLock = new object();
        }

        /// <summary>
        /// Returns a continuation of the send. A success passes the response through. An
        /// authentication failure leads to one re-login and one resend, whose result or exception
        /// becomes the task's. Any other fault is rethrown still wrapped in its AggregateException.
        /// Because of NotOnCanceled, a canceled send leaves the returned task canceled rather than
        /// running this code.
        /// </summary>
        public Task<IRestResponse<T>> Execute<T>(IRestRequest aRequest, CancellationToken aCancellationToken)
        {
            AppendParameters(aRequest);

            return iRestApi.Execute<T>(aRequest, aCancellationToken, checkResponseStatus:true).ContinueWith(aTask =>
            {
                if (aTask.IsFaulted)
                {
                    // GetBaseException unwraps nested AggregateExceptions down to the innermost
                    // one, whereas the other two methods check only the first InnerException.
                    var exception = aTask.Exception.GetBaseException();

                    if (exception is RestAuthenticationError)
                    {
                        // Repeat previous call after re-authenticating
                        ReAuthenticate(aCancellationToken);
                        // Parameters are appended again so the resent request carries the freshly
                        // obtained token in place of the rejected one.
                        this.AppendParameters(aRequest);
                        var retry = iRestApi.Execute<T>(aRequest, aCancellationToken, checkResponseStatus:true);
                        // Blocks a pool thread until the resend finishes. A second failure throws
                        // out of the continuation and faults the returned task, so a request is
                        // retried at most once.
                        retry.Wait();
                        return retry.Result;
                    }
                    else
                    {
                        throw aTask.Exception;
                    }
                }
                else
                {
                    return aTask.Result;
                }
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Follows the same flow as the generic overload, for responses without a typed body.
        /// </summary>
        public Task<IRestResponse> Execute(IRestRequest aRequest, CancellationToken aCancellationToken)
        {
            AppendParameters(aRequest);

            return iRestApi.Execute(aRequest, aCancellationToken, checkResponseStatus:true).ContinueWith(aTask =>
            {
                if (aTask.IsFaulted)
                {
                    var exception = aTask.Exception.InnerException;
                    // Token Error or privileges error ('user isn't eligible for streaming')
                    if (exception is RestAuthenticationError || (aRequest.Url.StartsWith ("sessions") && exception is NotFoundError))
                    {
                        ReAuthenticate(aCancellationToken);
                        AppendParameters(aRequest);
                        var retry = iRestApi.Execute(aRequest, aCancellationToken, checkResponseStatus:true);
                        retry.Wait();
                        return retry.Result;
                    }
                    else
                    {
                        throw aTask.Exception;
                    }
                }
                else
                {
                    return aTask.Result;
                }
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Follows the same flow as Execute, but returns the raw response.
        /// </summary>
        public Task<IRawRestResponse> ExecuteRaw(IRestRequest request, CancellationToken cancellationToken)
        {
            AppendParameters(request);

            return iRestApi.ExecuteRaw(request, cancellationToken, checkResponseStatus:true).ContinueWith(aTask =>
            {
                if (aTask.IsFaulted)
                {
                    var exception = aTask.Exception.InnerException;
                    // Token Error or privileges error ('user isn't eligible for streaming')
                    if (exception is RestAuthenticationError || (request.Url.StartsWith ("sessions") && exception is NotFoundError))
                    {
                        ReAuthenticate(cancellationToken);
                        AppendParameters(request);
                        var retry = iRestApi.ExecuteRaw(request, cancellationToken, checkResponseStatus:true);
                        retry.Wait();
                        return retry.Result;
                    }
                    else
                    {
                        throw aTask.Exception;
                    }
                }
                else
                {
                    return aTask.Result;
                }
            }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Example: two requests fail at the same time. The first caller creates the login task,
        /// and the second finds it non-null and waits on that same task, so Login runs once for
        /// both.
        /// </summary>
        private void ReAuthenticate(CancellationToken aCancellationToken)
        {
            Task<QobuzCredentials> task = null;

            lock (iLock)
            {
                if (iReauthenticateTask == null)
                {
                    iReauthenticateTask = iAuthenticator.Login (aCancellationToken);
                }

                task = iReauthenticateTask;
            }

            try
            {
                // Blocks until the shared login finishes, outside the lock: the login runs on the
                // watchable thread, which takes the lock in IsAuthenticated. If it fails, the
                // exception propagates, iCredentials keeps its old value and the finally block
                // still clears the task.
                var credentials = task.Result;
                lock (iLock)
                {
                    iCredentials = credentials;
                }
            }
            finally
            {
                lock (iLock)
                {
                    // The task is cleared only if it is the one this call waited on, so a newer
                    // login stored after this one completed is not discarded.
                    if (iReauthenticateTask == task)
                    {
                        iReauthenticateTask = null;
                    }
                }
            }
        }

        private void AppendParameters(IRestRequest request)
        {
            List<string> idParams = new List<string>();
            idParams.Add("app_id");
            idParams.Add("user_auth_token");

            // Removing existing values before adding them keeps a resent request from carrying two
            // copies. Only the first parameter with each name is removed. The request must also
            // implement IRestRequestBuilder, or the cast throws.
            foreach (string parm in idParams)
            {
                // Remove previously set value
                if (request.Parameters.Any(p => p.Id == parm))
                {
                    ((IRestRequestBuilder)request).RemoveRequestParameter(request.Parameters.FirstOrDefault(p => p.Id == parm));
                }
            }

            // Reading under the lock takes the flag and the token from the same credentials
            // object, even while ReAuthenticate replaces it. When not authenticated, only app_id
            // is sent.
            lock(iLock)
            {
                request.AddQueryString ("app_id", iApplicationToken);

                if (iCredentials.IsAuthenticated)
                {
                    request.AddQueryString ("user_auth_token", iCredentials.UserAuthToken);
                }
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                lock (iLock)
                {
                    return iCredentials.IsAuthenticated;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the REST API passed to the constructor. When disposing is false, nothing is
        /// released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                iRestApi.Dispose();
            }
        }
    }
}
