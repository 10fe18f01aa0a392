using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn
{
    /// <summary>
    /// Sends REST calls through the wrapped IRestApi. Before each call it rewrites the request's
    /// query so that it carries the current account, partner and format parameters.
    /// </summary>
    public class TuneInSession : IStreamingServiceSession, IDisposable
    {
        private readonly IRestApi iRestApi;
        /// <summary>
        /// Guards every read and write of iCredentials, so the property setters and PrepareRequest
        /// on different threads see a consistent username, password and token.
        /// </summary>
        private readonly object iLock = new object();
        private TuneInCredentials iCredentials;
        public TuneInSession(IRestApi aRestApi, string aApplicationToken, TuneInCredentials aCredentials)
        {
            iRestApi = aRestApi;
            iCredentials = aCredentials;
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

        public string Username
        {
            get
            {
                lock (iLock)
                {
                    return iCredentials.Username;
                }
            }
            set
            {
                lock (iLock)
                {
                    iCredentials.Username = value;
                }
            }
        }

        public string Password
        {
            set
            {
                lock (iLock)
                {
                    iCredentials.Password = value;
                    // Setting a password also marks the credentials as authenticated, which is
                    // what later lets PrepareRequest send the password for calls that require it.
                    iCredentials.IsAuthenticated = true;
                }
            }
        }

        public string AccessToken
        {
            get
            {
                lock (iLock)
                {
                    return iCredentials.AccessToken;
                }
            }
        }

        public Task<IRestResponse> Execute(IRestRequest request, CancellationToken cancellationToken)
        {
            return Execute(request, cancellationToken, false);
        }

        /// <summary>
        /// The continuation rethrows a faulted task's AggregateException and otherwise passes the
        /// response through; with NotOnCanceled, a cancelled inner call leaves the returned task
        /// cancelled as well.
        /// </summary>
        public Task<IRestResponse> Execute(IRestRequest request, CancellationToken cancellationToken, bool apasswordRequired)
        {
            PrepareRequest(request, apasswordRequired);
            return iRestApi.Execute(request, cancellationToken, true).ContinueWith(aTask =>
            {
                if (aTask.IsFaulted)
                {
                    throw aTask.Exception;
                }
                return aTask.Result;
            }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IRestResponse<T>> Execute<T>(IRestRequest request, CancellationToken cancellationToken)
        {
            return Execute<T>(request, cancellationToken, false);
        }

        /// <summary>
        /// Unlike the non-generic overload, this returns the inner task directly, with no
        /// continuation wrapped around it.
        /// </summary>
        public Task<IRestResponse<T>> Execute<T>(IRestRequest request, CancellationToken cancellationToken, bool passwordRequired)
        {
            PrepareRequest(request, passwordRequired);
            return iRestApi.Execute<T>(request, cancellationToken, true);
        }

        /// <summary>
        /// Normalises a request in place before sending. Any inline "?a=1&amp;b=2" query is
        /// stripped from the URL and re-added as separate query parameters. Parameters with the
        /// reserved ids are then dropped, and the current credential values, render mode, locale
        /// and (for some endpoints) stream formats are appended.
        /// </summary>
        internal void PrepareRequest(IRestRequest request, bool passwordRequired)
        {
            var parms = new List<string>
            {
                "partnerId",
                "render",
                "username",
                "locale",
                "formats"
            };
            var urlParts = request.Url.Split('?');            
            request.WithUrl(urlParts[0]);
            // Inline pairs are copied only when the URL contains exactly one '?'; each pair is
            // split at '=' into name and value.
            if (urlParts.Length == 2)
            {
                var queryParms = urlParts[1].Replace("?", string.Empty).Split('&');                
                foreach (var parm in queryParms)
                {
                    var queryParm = parm.Split('=');                    
                    request.AddQueryString(queryParm[0], queryParm[1]);
                }
            }

            // For each reserved name, at most one matching parameter is removed, and this happens
            // before the current values are added below.
            foreach (var parm in parms)
            {
                if (request.Parameters.Any(p => p.Id == parm))
                {
                    request.RemoveRequestParameter(request.Parameters.FirstOrDefault(p => p.Id == parm));
                }
            }

            // All credential fields are read under one lock so that username, password and token
            // come from the same state.
            lock (iLock)
            {
                if (!string.IsNullOrEmpty(iCredentials.Username))
                    request.AddQueryString("username", iCredentials.Username);
                // The password is added only when the caller asks for it and a password has been
                // set through the Password property.
                if (iCredentials.IsAuthenticated && passwordRequired)
                    request.AddQueryString("password", iCredentials.Password);               

                request.AddQueryString("partnerId", iCredentials.AccessToken);
                request.AddQueryString("render", "json");
                request.AddQueryString("locale", iCredentials.Locale);


                // Compares the whole URL left after the query was stripped, so "Search.ashx"
                // matches but a path such as "x/Search.ashx" does not.
                if (request.Url == "Browse.ashx" || request.Url == "Describe.ashx" || request.Url == "Search.ashx")
                {
                    request.AddQueryString("formats", "mp3,aac,ogg,hls");
                }
                
            }
            // Added outside the lock because it does not depend on the credentials.
            request.AddHeader("Accept-Encoding", "gzip,deflate");
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released; with true the wrapped IRestApi is disposed
        /// through a cast to IDisposable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ((IDisposable)iRestApi).Dispose();
            }
        }
    }
}
