/*
 * Authenticates and signs V1 Airable HTTP requests. ConfigureClient must run first: it stores the
 * HttpClient that token fetches post through and sets base address, timeout and default headers.
 * SignRequest obtains an access token, either cached, shared with a fetch already in flight, or
 * fetched by posting a salted signature to "authentication", and then adds a Basic Authorization
 * header signed with the token, the secret and a server-adjusted timestamp. ProcessRequest marks
 * the token expired when the service reports an authentication error, so the next SignRequest
 * fetches anew. Token, expiry flag, in-flight task and clock offset are shared across threads
 * under lockObj.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyreTro.Os.App;
using meldaTo;

using Airable.V1.Objects;

namespace Airable.V1
{
    public class AirableHttpClientContextV1 : IAirableHttpClientContext
    {
        /// <summary>
        /// Number of characters of the random salt generated for each token request.
        /// </summary>
        private const int kSaltLength = 16;

        private readonly meldaTo.ILog log;
        private readonly Random random;

        private readonly string secret;
        private readonly string baseUri;
        private readonly object lockObj;
        /// <summary>
        /// Assigned only by ConfigureClient; the token fetch dereferences it, so SignRequest before
        /// ConfigureClient would fail.
        /// </summary>
        private HttpClient client;

        private string currentAccessToken;
        /// <summary>
        /// Local UTC minus server time, taken from the token response and subtracted when signing.
        /// For example local 1000 s and server 990 s give 10 s, so signing at local 1005 s sends
        /// timestamp 995.
        /// </summary>
        private TimeSpan serverTimeDifference;
        private bool accessTokenFetchInFlight;
        private bool currentAccessTokenExpired;
        /// <summary>
        /// Task handed to concurrent callers while a fetch runs; after a successful fetch it is
        /// replaced by a completed task holding the token.
        /// </summary>
        private Task<string> currentAccessTokenInflightRequest;
        private readonly AirableDeviceDescription deviceDescription;
        private readonly IAirableObjectDeserializer objectDeserializer;

        public AirableHttpClientContextV1(string baseUri, string secret, meldaTo.ILog log, AirableDeviceDescription deviceDescription, IAirableObjectDeserializer objectDeserializer)
        {
            this.log = log;
            this.baseUri = baseUri;
            this.secret = secret;
            this.deviceDescription = deviceDescription;
            this.objectDeserializer = objectDeserializer;

            this.random = new Random();
            this.lockObj = new object();
            this.accessTokenFetchInFlight = false;
            // Starts expired so the first SignRequest triggers a token fetch.
            this.currentAccessTokenExpired = true;
            this.currentAccessTokenInflightRequest = null;
        }

        public string DeviceId => deviceDescription.DeviceId;

        public void ConfigureClient(HttpClient client)
        {
            this.client = client;

            // Relative request URIs such as "authentication" resolve against this address.
            client.BaseAddress = new Uri(baseUri);
            client.Timeout = TimeSpan.FromSeconds(10);

            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", MakeUserAgent(deviceDescription));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-GB"));
        }

        /// <summary>
        /// Signs only after a token is available. A faulted token fetch is rethrown as its base
        /// exception so the returned task faults with it; if the token task or cancellationToken is
        /// cancelled, the continuation and hence the returned task are cancelled instead.
        /// </summary>
        public Task<HttpRequestMessage> SignRequest(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return FetchAccessToken(cancellationToken)
                .ContinueWith(t => 
                {
                    if (t.IsFaulted)
                    {
                        throw t.Exception.GetBaseException();
                    }
                    
                    DoSignRequest(request, t.Result, secret, serverTimeDifference);
                    return request;
                }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Classifies a parsed response: a null object throws DeserialisationException, an
        /// authentication error marks the token expired and asks the caller to retry, any other
        /// error throws AirableRequestException, and every non-error object counts as Success.
        /// </summary>
        public EAirableRequestResult ProcessRequest(HttpResponseHeaders headers, HttpStatusCode code, IAirableObject parsedObject)
        {
            if (parsedObject == null)
            {
                throw new DeserialisationException("< Not Implemented >");
            }

            if (parsedObject.ItemType == "error")
            {
                if (Objects.Error.IsAuthenticationError(parsedObject))
                {
                    lock (lockObj)
                    {
                        // Only the expiry flag changes; the next FetchAccessToken sees it and
                        // starts a new fetch rather than reusing the rejected token.
                        currentAccessTokenExpired = true;
                    }

                    return EAirableRequestResult.RetryAfterAuthenticationError;
                }
                else
                {
                    throw new AirableRequestException(parsedObject);
                }
            }

            return EAirableRequestResult.Success;
        }

        public void Reset() { }

        /// <summary>
        /// Chooses, under lockObj, among three cases so that at most one token request is
        /// outstanding: a valid token comes back as a completed task, a running fetch is shared,
        /// otherwise a new fetch starts.
        /// </summary>
        private Task<string> FetchAccessToken(CancellationToken cancellationToken)
        {
            Task<string> task = null;

            lock (lockObj)
            {
                if (!currentAccessTokenExpired)
                {
                    task = Task.FromResult(currentAccessToken);
                }
                else if (accessTokenFetchInFlight)
                {
                    task = currentAccessTokenInflightRequest;
                }
                else
                {
                    // The flag is set before the fetch begins, so callers arriving meanwhile take
                    // the in-flight branch; FetchAccessTokenAndUpdateInflight asserts it.
                    accessTokenFetchInFlight = true;
                    currentAccessTokenInflightRequest = FetchAccessTokenAndUpdateInflight();
                    task = currentAccessTokenInflightRequest;
                }
            }

            return task;
        }

        /// <summary>
        /// Wraps the raw fetch. On fault, cancellation or a false result it logs, clears the
        /// in-flight flag and throws, so every waiter sees the failure and the next call starts
        /// over; on success it clears the flag and returns the stored token.
        /// </summary>
        private Task<string> FetchAccessTokenAndUpdateInflight()
        {
            Do.Assert(accessTokenFetchInFlight);

            var task = FetchAccessToken()
                .ContinueWith(t =>
                {
                    // t.Result is read only after the fault and cancel checks have both failed, so
                    // it is never touched on a task that has no result.
                    if (t.IsFaulted || t.IsCanceled || !t.Result)
                    {
                        var ex = t.IsFaulted ? t.Exception.GetBaseException() : new HttpRequestException("Failed to fetch new access token.");
                        log.With(nameof(AirableHttpClientContextV1), nameof(FetchAccessTokenAndUpdateInflight)).Write("Failed to fetch new access token.", ex);

                        lock (lockObj)
                        {
                            accessTokenFetchInFlight = false;
                        }

                        throw ex;
                    }

                    // A fetch that returned true has stored a new token, so it is handed out.
                    lock (lockObj)
                    {
                        accessTokenFetchInFlight = false;
                        currentAccessTokenInflightRequest = Task.FromResult(currentAccessToken);
                        return currentAccessToken;
                    }
                });

            return task;
        }

        /// <summary>
        /// The signature hashes device id, comma-joined locales, a fresh salt and the secret,
        /// concatenated with no separators; the form sends the same values except the secret, so
        /// locales ["en-GB","de-DE"] are sent as "en-GB,de-DE". The bool result tells whether a
        /// token was stored.
        /// </summary>
        private Task<bool> FetchAccessToken()
        {
            var salt = EncryptionHelpers.GenerateRandomString(kSaltLength, random);
            var localeString = string.Join(",", deviceDescription.Locale);

            var stringToHash = new StringBuilder(2048);
            stringToHash.Append(deviceDescription.DeviceId);
            stringToHash.Append(localeString);
            stringToHash.Append(salt);
            stringToHash.Append(secret);
            var requestSignature = Hash.Create(stringToHash.ToString()).ToString();

            var authRequest = new HttpRequestMessage(HttpMethod.Post, "authentication");
            var keyValues = new List<KeyValuePair<string, string>>(6);
            keyValues.Add(new KeyValuePair<string, string>("device", deviceDescription.DeviceId));
            keyValues.Add(new KeyValuePair<string, string>("name", deviceDescription.DeviceName));
            keyValues.Add(new KeyValuePair<string, string>("version", deviceDescription.DeviceSoftwareVersion));
            keyValues.Add(new KeyValuePair<string, string>("locale", localeString));
            keyValues.Add(new KeyValuePair<string, string>("salt", salt));
            keyValues.Add(new KeyValuePair<string, string>("signature", requestSignature));
            authRequest.Content = new FormUrlEncodedContent(keyValues);

            // Signature details are logged only through this callback, which
            // ProcessAccessTokenResponse invokes when the service answers with an error object.
            return client.SendAsync(authRequest).ContinueWith(t => ProcessAccessTokenResponse(t, () =>
            {
                log.With(nameof(AirableHttpClientContextV1), nameof(FetchAccessToken)).Write("Signature Details:\n\tDevice: {0}\n\tName: {1}\n\tVersion: {2}\n\tLocale: {3}\n\tSalt: {4}\n\tSig: {5}",
                    deviceDescription.DeviceId,
                    deviceDescription.DeviceName,
                    deviceDescription.DeviceSoftwareVersion,
                    localeString,
                    string.IsNullOrEmpty(salt),
                    requestSignature);
            }), TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// Throws for a faulted send; returns false for a non-success status, missing content or an
        /// error object; for an access token it stores the token, clears expiry and records the
        /// clock offset under lockObj, then returns true.
        /// </summary>
        private bool ProcessAccessTokenResponse(Task<HttpResponseMessage> requestTask, Action logSignatureDetails)
        {
            if (requestTask.IsFaulted)
            {
                throw requestTask.Exception.GetBaseException();
            }

            var response = requestTask.Result;

            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            // Blocks on the content stream; this runs in a continuation after the response headers
            // have arrived.
            var stream = response.Content?.ReadAsStreamAsync()?.Result;

            if (stream == null)
            {
                return false;
            }

            IAirableObject responseObject = null;

            using (var s = stream)
            using (var sr = new StreamReader(s))
            using (var jsonReader = new JsonTextReader(sr))
            {
                var jsonFragment = JObject.Load(jsonReader);
                responseObject = objectDeserializer.LoadFromJson(jsonFragment);
            }
       
            if (responseObject.ItemType == "error")
            {
                var err = (Error)responseObject;
                log.With(nameof(AirableHttpClientContextV1), nameof(FetchAccessToken)).Write("Airable API error. '{0}'", err.Message);
                logSignatureDetails();
                return false;
            }
            else
            {
                // Any non-error object is treated as an AccessToken; an object of another class
                // would make this cast throw InvalidCastException.
                var accessTokenObject = (AccessToken)responseObject;
                Do.Assert(accessTokenObject != null, "No access token.");
                // ServerTimestamp is Unix seconds; for example 1000 becomes 1970-01-01 00:16:40
                // UTC.
                var remoteNow = DateTimeOffset.FromUnixTimeSeconds(accessTokenObject.ServerTimestamp).UtcDateTime;

                lock (lockObj)
                {
                    currentAccessToken = accessTokenObject.Value;
                    currentAccessTokenExpired = false;
                    serverTimeDifference = DateTime.UtcNow - remoteNow;
                }

                return true;
            }
        }

        private static string MakeUserAgent(AirableDeviceDescription deviceDescription)
        {
            // Name and version joined by a hyphen, e.g. "Radio" and "1.2" give "Radio-1.2".
            return $"{deviceDescription.DeviceName}-{deviceDescription.DeviceSoftwareVersion}";
        }

        /// <summary>
        /// Hashes token, secret and the server-adjusted Unix timestamp, then sends Base64 of
        /// "token:signature" under the Basic scheme; token "t" with signature "s" gives "dDpz".
        /// </summary>
        private static void DoSignRequest(HttpRequestMessage request, string accessToken, string secret, TimeSpan serverTimeDifference)
        {
            var stringToHash = new StringBuilder(2048);
            stringToHash.Append(accessToken);
            stringToHash.Append(secret);

            var timestamp = (DateTimeOffset.UtcNow - serverTimeDifference).ToUnixTimeSeconds();
            stringToHash.Append(timestamp);

            var signature = Hash.Create(stringToHash.ToString()).ToString();

            // Generate authentication header...
            var stringToEncode = accessToken + ":" + signature;
            var authentication = Convert.ToBase64String(Encoding.UTF8.GetBytes(stringToEncode));
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authentication);
        }
    }
}
