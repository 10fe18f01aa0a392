/*
 * Wraps a caller-supplied HttpClient to send REST requests described by IRestRequest objects and
 * to turn the replies into response objects. Every public call goes through ExecuteTaskAsync,
 * which builds the URL from segment and query parameters, adds header and body parameters, sends
 * with a token linked to both the caller and the instance, logs, and can map the status code to an
 * exception. Execute keeps only status and reason, ExecuteRaw hands the body stream to the caller,
 * and Execute<T> reads that stream and deserializes it as JSON. Dispose cancels in-flight requests
 * through the shared token source and disposes the client.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#endregion

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Thrown by CheckResponseStatusCode for any status it has no more specific error for.
    /// </summary>
    public class RestError : Exception
    {
        public RestError()
        {
        }

        public RestError(string aMessage, Exception innerException)
            : base(aMessage, innerException)
        {
        }
    }

    public sealed class RestApi : IRestApi, IDisposable
    {
        /// <summary>
        /// 20 seconds, applied to the client as its overall request timeout.
        /// </summary>
        private const int kDefaultRequestTimeoutMs = 20 * 1000;
        private readonly ILog log;
        private readonly string baseUrl;
        private readonly HttpClient client;
        private readonly string serviceName;
        private readonly JsonSerializer jsonSerializer;
        /// <summary>
        /// Parameter ids whose values are shown as asterisks in logged request text; held in lower
        /// case.
        /// </summary>
        private readonly IEnumerable<string> obfuscatedParameterNames;
        /// <summary>
        /// Cancelled on Dispose; each request links its own token to this one, so disposal aborts
        /// every request still in flight.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Set by Dispose so later calls build and send nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Uses the default masked names username, password and token, and sets verbose logging.
        /// </summary>
        public RestApi(string baseUrl, ILog log, string serviceName, HttpClient httpClient, bool verboseLogging)
            : this(baseUrl, log, serviceName, new[] { "username", "password", "token" }, httpClient)
        {
            this.LoggingEnabled = verboseLogging;
        }

        public RestApi(string baseUrl, ILog log, string serviceName, HttpClient httpClient)
            : this(baseUrl, log, serviceName, new[] { "username", "password", "token" }, httpClient)
        { }

        /// <summary>
        /// A null name list masks nothing; names are lowercased once here so later lookups can
        /// compare case-insensitively.
        /// </summary>
        public RestApi(string baseUrl, ILog log, string serviceName, IEnumerable<string> obfuscatedParameterNames, HttpClient httpClient)
        {
            this.log = log;
            this.baseUrl = baseUrl;
            this.client = httpClient;
            this.serviceName = serviceName;
            this.obfuscatedParameterNames = obfuscatedParameterNames == null
                                                ? new string[0]
                                                : obfuscatedParameterNames.Select(p => p?.ToLowerInvariant()).ToArray();

            this.cancellationTokenSource = new CancellationTokenSource();

            // Sets BaseAddress and Timeout on the shared client, so the client must not have sent
            // any request before this instance is built.
            this.client.BaseAddress = new Uri(this.baseUrl);
            this.client.Timeout = TimeSpan.FromMilliseconds(kDefaultRequestTimeoutMs);
            // Null members are skipped when serializing with this serializer.
            this.jsonSerializer = new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore,
            };

            this.jsonSerializer.Error += this.OnJsonSerializerError;
        }

        public bool LoggingEnabled { get; set; }

        public void Log(string aMessage)
        {
            this.log.Write("{0}\n", aMessage);
        }

        public Task<IRestResponse> Execute(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true)
        {
            // With NotOnCanceled, a cancelled request skips this continuation and the returned
            // task ends cancelled. A failed request rethrows its exception. The response is
            // disposed once status and reason are copied, and the body is never read.
            return this.ExecuteTaskAsync(request, cancellationToken, checkResponseStatus)
                .ContinueWith(
                    (task) =>
                    {
                        // Unwraps the AggregateException so callers see the underlying error, such
                        // as RestAuthenticationError.
                        if (task.IsFaulted)
                        {
                            throw task.Exception.GetBaseException();
                        }

                        using (var response = task.Result)
                        {
                            return (IRestResponse)new RestResponse(response.StatusCode, response.ReasonPhrase);
                        }
                    },
                    cancellationToken,
                    TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                    TaskScheduler.Default);
        }

        /// <summary>
        /// On success the returned body stream belongs to the caller, who must dispose it; the
        /// HttpResponseMessage is not disposed here.
        /// </summary>
        public Task<IRawRestResponse> ExecuteRaw(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true)
        {
            return this.ExecuteTaskAsync(request, cancellationToken, checkResponseStatus)
                .ContinueWith(
                    (t) =>
                    {
                        if (t.IsFaulted)
                        {
                            // Unlike Execute, the AggregateException is rethrown as is, without
                            // unwrapping.
                            throw t.Exception;
                        }

                        var response = t.Result;

                        // A null response is what ExecuteTaskAsync returns when the send was
                        // cancelled, so cancellation surfaces here as this exception.
                        if (response == null || response.Content == null)
                        {
                            this.Log(string.Format("{0} : RestApi returned response but the content was null.", this.serviceName));
                            response?.Dispose();

                            throw new Exception("RestApi response or response content was null: " + request.Url);
                        }

                        // Blocks this continuation until the content stream is available.
                        var responseStream = response.Content.ReadAsStreamAsync().Result;
                        
                        var rawRestResposne = new RawRestResponse(response.StatusCode, response.ReasonPhrase, response.Headers, responseStream);
                        return (IRawRestResponse)rawRestResposne;

                    },
                    cancellationToken,
                    TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                    TaskScheduler.Default);
        }

        /// <summary>
        /// Builds on ExecuteRaw: the whole body is read as text, optionally logged, then
        /// deserialized to T with the instance serializer.
        /// </summary>
        public Task<IRestResponse<T>> Execute<T>(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true)
        {
            return this.ExecuteRaw(request, cancellationToken, checkResponseStatus)
                .ContinueWith(
                    (t) =>
                    {
                        if (t.IsFaulted)
                        {
                            throw t.Exception;
                        }

                        var response = t.Result;

                        try
                        {
                            using (var stream = response.Body)
                            using (var streamReader = new StreamReader(stream))
                            {
                                // Reading to a string first lets the same text be logged and then
                                // parsed.
                                var responseBody = streamReader.ReadToEnd();

                                if (this.LoggingEnabled)
                                {
                                    this.Log(string.Format("{0} : {1} [{2}] response:\n{3}\n–", this.serviceName, request.Url, response.StatusCode, responseBody));
                                }

                                using (var jsonTextReader = new JsonTextReader(new StringReader(responseBody)))
                                {
                                    // A JSON error raises the serializer's Error event first; the
                                    // handler does not mark it handled, so the exception
                                    // propagates to the catch below.
                                    var data = this.jsonSerializer.Deserialize<T>(jsonTextReader);
                                    var restResponse = new RestResponse<T>(response.StatusCode, response.ReasonPhrase, response.ETag, data);

                                    return (IRestResponse<T>)restResponse;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs and rethrows with the original stack trace, so the returned
                            // task faults.
                            this.Log(string.Format("{0} : RestApi failed to read and/or deserialse the response. {1}", this.serviceName, ex));
                            throw;
                        }

                    },
                    cancellationToken,
                    TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                    TaskScheduler.Default);
        }

        /// <summary>
        /// The shared core of all public calls: builds and sends the message, then logs and checks
        /// the reply.
        /// </summary>
        private Task<HttpResponseMessage> ExecuteTaskAsync(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus)
        {
            if (this.disposed)
            {
                // After Dispose no request message is built or sent.
                return Task.FromCanceled<HttpResponseMessage>(cancellationToken);
            }

            var url = BuildUrl(request);

            // Builds the request message & attaches all headers & body
            var httpRequestMessage = this.GetHttpRequestMessage(request, url);
            this.AddHeaders(httpRequestMessage, request.Parameters);
            httpRequestMessage.Content = this.GetContentFromParameters(request);

            // Either the caller's token or this instance's Dispose cancels the send.
            var requestCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                this.cancellationTokenSource.Token,
                cancellationToken);

            // Send the request, get the response
            return this.client
                .SendAsync(httpRequestMessage, requestCancellationTokenSource.Token)
                .ContinueWith(
                    t =>
                    {
                        // The linked source is only needed for the send, which has finished by
                        // this point.
                        requestCancellationTokenSource.Dispose();

                        if (t.IsCanceled)
                        {
                            if (this.LoggingEnabled)
                            {
                                this.Log(string.Format("{0} : RestApi request was canceled: {1}\n", this.serviceName, this.FormatRequest(request)));
                            }

                            // Cancellation yields a null result rather than a cancelled task.
                            return null;
                        }

                        if (t.IsFaulted)
                        {
                            // Unwraps the AggregateException to log and rethrow the underlying
                            // error.
                            var ex = t.Exception.GetBaseException();
                            this.Log(string.Format("{0} : RestApi exception: {1}\n{2}\n", this.serviceName, this.FormatRequest(request), ex));
                            throw ex;
                        }

                        var response = t.Result;

                        this.LogResponse(response);

                        // Passing false lets callers receive and inspect non-success responses
                        // instead of getting an exception.
                        if (checkResponseStatus)
                        {
                            this.CheckResponseStatusCode(response);
                        }

                        return response;
                    },
                    requestCancellationTokenSource.Token,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
        }

        /// <summary>
        /// Missing content length is shown as -1 and missing content location as unknown.
        /// </summary>
        private void LogResponse(HttpResponseMessage response)
        {
            if (this.LoggingEnabled)
            {
                var contentLength = response.Content.Headers.ContentLength.GetValueOrDefault(-1);
                var contentLocation = response.Content.Headers.ContentLocation?.AbsolutePath ?? "unknown";
                this.Log($"Response from {contentLocation} : {response.StatusCode}, {contentLength}, {response}");
            }
        }

        /// <summary>
        /// 200, 201, 204 and 304 pass; 401, 404 and 412 map to their own error types; any other
        /// status, such as 500, throws RestError with the status name in its message.
        /// </summary>
        private void CheckResponseStatusCode(HttpResponseMessage response)
        {
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                case HttpStatusCode.NoContent:
                case HttpStatusCode.NotModified:
                    return;
                case HttpStatusCode.Unauthorized:
                    throw new RestAuthenticationError();
                case HttpStatusCode.NotFound:
                    throw new NotFoundError();
                case HttpStatusCode.PreconditionFailed:
                    throw new RestConcurrencyViolationError(new RestResponse(response.StatusCode, response.ReasonPhrase));
                default:
                    throw new RestError($"Error retrieving response.  Status code {response.StatusCode}", null);
            }
        }

        /// <summary>
        /// Form parameters take precedence: if any RequestBody parameter exists, JSON body
        /// parameters are ignored. Example: RequestBody a=1 and b=2 give the form body a=1&amp;b=2.
        /// Otherwise only the first RequestBodyJson value is serialized; with neither kind, the
        /// message has no content.
        /// </summary>
        internal HttpContent GetContentFromParameters(IRestRequest request)
        {
            var formContentParameters = request.Parameters.Where(p => p.Type == EParameterType.RequestBody);
            var requestBodyParameters = request.Parameters.Where(p => p.Type == EParameterType.RequestBodyJson);

            if (formContentParameters.Any())
            {
                var content = formContentParameters.Select(p => new KeyValuePair<string, string>(p.Id, p.Value.ToString()));
                return new FormUrlEncodedContent(content);
            }
            else if (requestBodyParameters.Any())
            {
                var serialisedRequestObject = JsonConvert.SerializeObject(requestBodyParameters.First().Value);
                return new StringContent(serialisedRequestObject, Encoding.UTF8, "application/json");
            }

            return null;
        }

        /// <summary>
        /// Example: service Svc, GET /users with id=5 and password=x gives Svc request ~ GET /users
        /// [id=5,password=********].
        /// </summary>
        private string FormatRequest(IRestRequest request)
        {
            return string.Format(
                "{0} request ~ {1} {2} [{3}]",
                this.serviceName,
                request.Method,
                request.Url,
                string.Join(",", request.Parameters.Select(p => this.FormatParameter(p))));
        }

        private string FormatParameter(IRequestParameter parameter)
        {
            if (parameter == null)
            {
                return "NULL";
            }

            return string.Format("{0}={1}", parameter.Id, this.ObfuscateParameterValue(parameter));
        }

        /// <summary>
        /// The id check comes first, so a masked name shows asterisks even when its value is null;
        /// matching ignores case because both sides are lowercased.
        /// </summary>
        private string ObfuscateParameterValue(IRequestParameter aParameter)
        {
            if (aParameter != null &&
                aParameter.Id != null &&
                this.obfuscatedParameterNames.Contains(aParameter.Id.ToLowerInvariant()))
            {
                return "********";
            }

            if (aParameter == null || aParameter.Value == null)
            {
                return "NULL";
            }

            return aParameter.Value.ToString();
        }

        /// <summary>
        /// Each header parameter's value is treated as a sequence of objects; each item's text
        /// becomes one value of the header named by the parameter id.
        /// </summary>
        private void AddHeaders(HttpRequestMessage request, IEnumerable<IRequestParameter> parameters)
        {
            var headers = parameters.Where(v => v.Type == EParameterType.Header);

            if (headers.Any())
            {
                foreach (var header in headers)
                {
                    var value = (header.Value as IEnumerable<object>).Select(v => v.ToString());
                    request.Headers.Add(header.Id, value);
                }
            }
        }

        private HttpRequestMessage GetHttpRequestMessage(IRestRequest request, string resource)
        {
            switch (request.Method)
            {
                case EMethod.GET:
                    return new HttpRequestMessage(HttpMethod.Get, resource);
                case EMethod.POST:
                    return new HttpRequestMessage(HttpMethod.Post, resource);
                case EMethod.DELETE:
                    return new HttpRequestMessage(HttpMethod.Delete, resource);
                case EMethod.PUT:
                    return new HttpRequestMessage(HttpMethod.Put, resource);
                case EMethod.PATCH:
                    // PATCH is built from its method name; any other EMethod value throws.
                    return new HttpRequestMessage(new HttpMethod("PATCH"), resource);
                default:
                    throw new InvalidOperationException("Attempting to perform request with invalid method.");
            }
        }

        // Format the given URL with "segment" parameters; they are pulled
        // from the parameters collection and used during Url formatting
        public static string BuildUrl(IRestRequest request)
        {
            // Example: Url /users/{id} with UrlSegment id=42 and QueryString q="a b" gives
            // /users/42?q=a%20b. Replace swaps every occurrence of the placeholder.
            var urlSegmentParams = request.Parameters.Where(v => v.Type == EParameterType.UrlSegment);

            var url = request.Url;
            foreach (var p in urlSegmentParams)
            {
                var candidate = "{" + p.Id + "}";
                url = url.Replace(candidate, p.Value.ToString());
            }

            // Any brace left over, from an unfilled placeholder or inside a substituted value,
            // makes the URL invalid.
            if (url.Contains("{") || url.Contains("}"))
            {
                throw new InvalidOperationException(
                    "Failed to fill out all url segment parameters. Perhaps they weren't all provided?");
            }

            var qs = GenerateQueryStringFromParams(request.Parameters);

            // With no query parameters the URL gets no question mark.
            if (!string.IsNullOrEmpty(qs))
            {
                return string.Format("{0}?{1}", url, qs);
            }

            return url;
        }

        /// <summary>
        /// Values are escaped with Uri.EscapeDataString, names are not; pairs are joined with
        /// ampersands, and no parameters give an empty string.
        /// </summary>
        internal static string GenerateQueryStringFromParams(IEnumerable<IRequestParameter> parameters)
        {
            var queryStringParams = parameters.Where(v => v.Type == EParameterType.QueryString);

            var segments = new List<string>();

            foreach (var p in queryStringParams)
            {
                segments.Add(p.Id + "=" + Uri.EscapeDataString(p.Value.ToString()));
            }

            return String.Join("&", segments);
        }

        /// <summary>
        /// Only logs; the error is not marked handled, so deserialization still fails.
        /// </summary>
        private void OnJsonSerializerError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
        {
            if (this.LoggingEnabled)
            {
                this.log.Write("JSON (de)serialisation error: {0}", e);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag is set first so new calls stop at ExecuteTaskAsync; cancelling the token source
        /// aborts in-flight requests. The HttpClient is disposed here even though the caller
        /// supplied it, so it must not be used elsewhere afterwards.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.disposed = true;

                this.jsonSerializer.Error -= this.OnJsonSerializerError;
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
                this.client.CancelPendingRequests();
                this.client.Dispose();
            }
        }
    }
}
