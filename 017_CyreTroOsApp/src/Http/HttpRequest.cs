/*
 * Wraps an OWIN environment dictionary as a typed request, adds extension methods that write whole
 * text or JSON responses, and models the routed path with its query through Lri. A handler builds
 * HttpRequest from the environment and parses its path and query with Lri.ParsePath and
 * Lri.ParseQuery. It then routes by popping one segment per level with Pop, which keeps the same
 * query. Every response goes through one private writer that sets status, reason, content headers
 * and body in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CyreTro.Http;

namespace CyreTro.Os.App
{
    /// <summary>One HTTP request and its response, as the OWIN environment holds them.</summary>
    public interface IHttpRequest
    {
        IEnumerable<string> Path { get; }
        string Version { get; }
        string Method { get; }
        string Scheme { get; }
        string Query { get; }
        IDictionary<string, string[]> RequestHeaders { get; }
        string RequestProtocol { get; }
        Stream RequestBody { get; }
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        string ResponseProtocol { get; set; }
        IDictionary<string, string[]> ResponseHeaders { get; }
        Stream ResponseBody { get; }
        CancellationToken CancellationToken { get; }
    }

    /// <summary>Reads and writes the request through the OWIN environment dictionary.</summary>
    public class HttpRequest : IHttpRequest
    {
        private readonly IHttpEnvironment iEnvironment;

        /// <summary>
        /// Every member reads or writes through the HttpEnvironment made here, so the request keeps
        /// no state of its own beyond that wrapper.
        /// </summary>
        public HttpRequest(IDictionary<string, object> aEnvironment)
        {
            iEnvironment = new HttpEnvironment(aEnvironment);
        }

        public IEnumerable<string> Path => iEnvironment.Path;
        /// <summary>
        /// Read straight from the environment key, unlike the other members, which go through
        /// HttpEnvironment helpers.
        /// </summary>
        public string Version => iEnvironment["owin.Version"] as string;
        public string Method => iEnvironment.Method();
        public string Scheme => iEnvironment.Scheme();
        public string Query => iEnvironment.Query();
        public IDictionary<string, string[]> RequestHeaders => iEnvironment.RequestHeaders();
        public string RequestProtocol => iEnvironment.RequestProtocol();
        public Stream RequestBody => iEnvironment.RequestBody();

        public int StatusCode
        {
            get => iEnvironment.StatusCode();
            set => iEnvironment.SetStatusCode(value);
        }

        public string ReasonPhrase
        {
            get => iEnvironment.ReasonPhrase();
            set => iEnvironment.SetReasonPhrase(value);
        }

        public string ResponseProtocol
        {
            get => iEnvironment.ResponseProtocol();
            set => iEnvironment.SetResponseProtocol(value);
        }

        public IDictionary<string, string[]> ResponseHeaders => iEnvironment.ResponseHeaders();
        public Stream ResponseBody => iEnvironment.ResponseBody();
        public CancellationToken CancellationToken => iEnvironment.CancellationToken();
    }

    public static class HttpRequestExtensions
    {
        /// <summary>Answers 200 with the value as UTF-8 JSON.</summary>
        public static void Send(this IHttpRequest aRequest, JsonValue aValue)
        {
            // A null value is sent as the JSON text null, so the body is never empty.
            Respond(aRequest, 200, "OK", "application/json", (aValue ?? JsonValue.Null).Serialise());
        }

        public static void SendNotFound(this IHttpRequest aRequest)
        {
            Respond(aRequest, 404, "Not Found", "text/plain", "Not Found");
        }

        public static void SendBadRequest(this IHttpRequest aRequest, string aMessage)
        {
            Respond(aRequest, 400, "Bad Request", "text/plain", aMessage);
        }

        public static void SendInternalServerError(this IHttpRequest aRequest, Exception aException)
        {
            // A null exception gives an empty body, because the null message falls through to the
            // empty string in Respond.
            Respond(aRequest, 500, "Internal Server Error", "text/plain", aException?.Message);
        }

        /// <summary>
        /// Status, reason and headers are set before any body byte is written, which is the order
        /// they travel in on the wire. The encoder writes no byte order mark, and Content-Length
        /// counts bytes, not characters: a body of "é" is one char but two bytes, so the header
        /// says 2. When ResponseHeaders is null the body is still written, only without these
        /// headers.
        /// </summary>
        private static void Respond(IHttpRequest aRequest, int aStatus, string aReason, string aContentType, string aBody)
        {
            var bytes = new UTF8Encoding(false).GetBytes(aBody ?? string.Empty);
            aRequest.StatusCode = aStatus;
            aRequest.ReasonPhrase = aReason;
            var headers = aRequest.ResponseHeaders;
            if (headers != null)
            {
                headers["Content-Type"] = new[] { aContentType + "; charset=utf-8" };
                headers["Content-Length"] = new[] { bytes.Length.ToString() };
            }
            aRequest.ResponseBody.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>The path left to route, plus the query parameters.</summary>
    public interface ILri : IEnumerable<string>
    {
        /// <summary>The query parameter, or null when absent.</summary>
        string this[string aKey] { get; }
        IEnumerable<string> Path { get; }
        LriQuery Query { get; }
        ILri Pop();
    }

    /// <summary>Query parameters; the indexer gives null for a missing key.</summary>
    public class LriQuery : Dictionary<string, string>
    {
        public LriQuery(IDictionary<string, string> aValues)
            : base(aValues ?? new Dictionary<string, string>())
        {
        }

        /// <summary>
        /// Hides the base indexer, so a missing key gives null only when the object is used as
        /// LriQuery; through a Dictionary or IDictionary reference the base indexer still throws
        /// for a missing key.
        /// </summary>
        public new string this[string aKey] => TryGetValue(aKey, out var value) ? value : null;
    }

    public class Lri : ILri
    {
        private readonly IEnumerable<string> iPath;

        public Lri(IEnumerable<string> aPath, IDictionary<string, string> aQuery)
        {
            // Copied to a list once, so the caller's enumerable is walked only once and later
            // changes to it do not show here.
            iPath = aPath.ToList();
            // An LriQuery passed in is reused, not copied, so every Lri made by Pop shares one
            // query object.
            Query = aQuery as LriQuery ?? new LriQuery(aQuery);
        }

        public LriQuery Query { get; }
        public IEnumerable<string> Path => iPath;
        public string this[string aKey] => Query[aKey];

        /// <summary>The same query with the first path segment removed.</summary>
        public ILri Pop() => new Lri(iPath.Skip(1), Query);

        public IEnumerator<string> GetEnumerator() => iPath.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>"a=1&amp;b=x%20y" gives a: "1", b: "x y"; a key without '=' maps to the empty string. Null or empty gives no entries.</summary>
        public static IDictionary<string, string> ParseQuery(string aQuery)
        {
            var result = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(aQuery))
            {
                // A leading '?' is dropped and empty parts are skipped, so "?a=1&&b" gives a: "1",
                // b: "". Only the first '=' splits a part, so "k=x=y" gives k: "x=y". A repeated
                // key keeps its last value, and UnescapeDataString leaves '+' as it is.
                foreach (var part in aQuery.TrimStart('?').Split('&'))
                {
                    if (part.Length == 0)
                    {
                        continue;
                    }
                    int equals = part.IndexOf('=');
                    string key = equals < 0 ? part : part.Substring(0, equals);
                    string value = equals < 0 ? string.Empty : part.Substring(equals + 1);
                    result[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
                }
            }
            return result;
        }

        /// <summary>"/a//b/c%2Fd" gives "a", "b", "c/d".</summary>
        public static IEnumerable<string> ParsePath(string aPath)
        {
            // Empty segments from leading, trailing or doubled slashes are dropped before
            // unescaping, so an escaped slash stays inside its own segment.
            return aPath.Split('/').Where(s => s.Length > 0).Select(Uri.UnescapeDataString).ToList();
        }
    }
}
