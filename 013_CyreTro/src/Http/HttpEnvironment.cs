/*
 * Wraps an OWIN-style environment dictionary for HTTP request handling, exposing the request path
 * as decoded segments and typed accessors for the standard "owin.*" keys. HttpRouter turns the raw
 * dictionary into an HttpEnvironment, matches the first path segment against its registered
 * labels, and hands the matching handler an HttpEnvironmentSkip whose path drops that segment.
 * Both environment types read and write the same dictionary, so a value set through one wrapper is
 * visible through every other wrapper of that request. A null key on the indexer returns the whole
 * dictionary, which is how Environment() and HttpEnvironmentSkip reach it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace CyreTro.Http
{
    public class HttpEnvironment : IHttpEnvironment
    {
        private readonly IDictionary<String, Object> iEnvironment;
        /// <summary>
        /// Produced lazily by the SplitPath iterator, so each enumeration re-splits the path string
        /// captured at construction.
        /// </summary>
        private readonly IEnumerable<String> iPath;

        public HttpEnvironment(IDictionary<String, Object> aEnvironment)
        {
            iEnvironment = aEnvironment;
            iPath = SplitPath(iEnvironment["owin.RequestPath"] as String);
        }

        /// <summary>
        /// Splits on '/' and drops empty parts, so leading, trailing and doubled slashes yield no
        /// segments: "/a//b%20c/" gives "a" and "b c". Each part is percent-decoded after
        /// splitting, so an encoded "%2F" stays inside one segment as "/".
        /// </summary>
        private IEnumerable<String> SplitPath(String aPath)
        {
            String[] parts = aPath.Split('/');
            foreach (String part in parts)
            {
                if (part.Length > 0)
                {
                    yield return Uri.UnescapeDataString(part);
                }
            }
        }

        public IEnumerable<String> Path
        {
            get 
            {
                return iPath;
            }
        }

        /// <summary>
        /// A null key returns the backing dictionary itself instead of looking up a value. Any
        /// other key is read from or written to that dictionary directly.
        /// </summary>
        public Object this[String aKey]
        {
            get
            {
                if (aKey == null)
                {
                    return iEnvironment;
                }
                return iEnvironment[aKey];
            }
            set
            {
                iEnvironment[aKey] = value;
            }
        }
    }

    public static class HttpEnvironmentExtensions
    {
        /// <summary>
        /// Returns a wrapper over the same dictionary with the first path segment removed. Its
        /// constructor also rewrites "owin.RequestPath" in that shared dictionary.
        /// </summary>
        public static IHttpEnvironment Skip(this IHttpEnvironment aEnvironment)
        {
            return new HttpEnvironmentSkip(aEnvironment);
        }
        public static String Method(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment["owin.RequestMethod"] as String;
        }

        public static String Scheme(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment["owin.RequestScheme"] as String;
        }
        public static String Query(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment["owin.RequestQueryString"] as String;
        }
        public static IDictionary<String, String[]> RequestHeaders(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment["owin.RequestHeaders"] as IDictionary<String, String[]>;
        }
        public static String RequestProtocol(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment["owin.RequestProtocol"] as String;
        }
        public static Stream RequestBody(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment["owin.RequestBody"] as Stream;
        }
        /// <summary>
        /// This is an unboxing cast, so the stored value must be a boxed Int32. Unlike the "as"
        /// accessors, a value of another type throws instead of giving null.
        /// </summary>
        public static Int32 StatusCode(this IHttpEnvironment aEnvironment)
        {
            return (Int32)aEnvironment["owin.ResponseStatusCode"];
        }
        public static void SetStatusCode(this IHttpEnvironment aEnvironment, Int32 aValue)
        {
            aEnvironment["owin.ResponseStatusCode"] = aValue;
        }
        public static String ReasonPhrase(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment["owin.ResponseReasonPhrase"] as String;
        }
        public static void SetReasonPhrase(this IHttpEnvironment aEnvironment, String aValue)
        {
            aEnvironment["owin.ResponseReasonPhrase"] = aValue;
        }
        public static String ResponseProtocol(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment["owin.ResponseProtocol"] as String;
        }
        public static void SetResponseProtocol(this IHttpEnvironment aEnvironment, String aValue)
        {
            aEnvironment["owin.ResponseProtocol"] = aValue;
        }
        public static IDictionary<String, String[]> ResponseHeaders(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment["owin.ResponseHeaders"] as IDictionary<String, String[]>;
        }
        public static Stream ResponseBody(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment["owin.ResponseBody"] as Stream;
        }
        public static CancellationToken CancellationToken(this IHttpEnvironment aEnvironment)
        {
            return (CancellationToken)aEnvironment["owin.CallCancelled"];
        }
        /// <summary>
        /// Uses the indexer's null-key convention to get the whole dictionary back.
        /// </summary>
        public static IDictionary<String, Object> Environment(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment[null] as IDictionary<String, Object>;
        }
    }

    /// <summary>
    /// Environment view one route level deeper that reads and writes the same dictionary as the
    /// wrapper it was made from.
    /// </summary>
    class HttpEnvironmentSkip : IHttpEnvironment
    {
        private readonly IDictionary<String, Object> iEnvironment;
        private readonly IEnumerable<String> iPath;

        public HttpEnvironmentSkip(IHttpEnvironment aEnvironment)
        {
            iEnvironment = aEnvironment.Environment();
            // Deferred: each enumeration walks the parent's Path again and skips its first
            // segment.
            iPath = aEnvironment.Path.Skip(1);
            // Stores the remaining decoded segments joined by "/", with no leading slash. For Path
            // "a", "b c", "d" this stores "b c/d". The parent wrapper's Path does not change,
            // because it was split from the original string.
            iEnvironment["owin.RequestPath"] = String.Join("/", iPath);
        }

        public IEnumerable<String> Path
        {
            get
            {
                return iPath;
            }
        }

        public Object this[String aKey]
        {
            get
            {
                if (aKey == null)
                {
                    return iEnvironment;
                }
                return iEnvironment[aKey];
            }
            set
            {
                iEnvironment[aKey] = value;
            }
        }
    }

    public class HttpRouter
    {
        private readonly Func<IHttpEnvironment, System.Threading.Tasks.Task> iDefault;
        private readonly Dictionary<String, Func<IHttpEnvironment, System.Threading.Tasks.Task>> iRoutes;

        /// <summary>
        /// With no default handler, the fallback returns null instead of a Task when no route
        /// matches.
        /// </summary>
        public HttpRouter() : this(e => null) { }
        public HttpRouter(Func<IHttpEnvironment, System.Threading.Tasks.Task> aDefault)
        {
            iDefault = aDefault;
            iRoutes = new Dictionary<string, Func<IHttpEnvironment, System.Threading.Tasks.Task>>();
        }
        /// <summary>
        /// Labels are compared with whole first segments using the dictionary's default
        /// case-sensitive comparer. Adding the same label twice throws from Dictionary.Add.
        /// </summary>
        public void Add(String aLabel, Func<IHttpEnvironment, System.Threading.Tasks.Task> aHandler)
        {
            iRoutes.Add(aLabel, aHandler);
        }

        /// <summary>
        /// Only the first segment is examined. For path "api", "items" and a route "api", the
        /// handler gets a view whose Path is "items". An empty path or an unknown first segment
        /// goes to the default handler with the environment unchanged.
        /// </summary>
        public System.Threading.Tasks.Task HandleRequest(IHttpEnvironment aEnvironment)
        {
            if (aEnvironment.Path.Any())
            {
                String route = aEnvironment.Path.First();
                Func<IHttpEnvironment, System.Threading.Tasks.Task> handler;
                if (iRoutes.TryGetValue(route, out handler))
                {
                    return handler(aEnvironment.Skip());
                }
            }
            return iDefault(aEnvironment);
        }

        /// <summary>
        /// Entry point for a raw environment dictionary, whose "owin.RequestPath" must hold a
        /// string to split.
        /// </summary>
        public System.Threading.Tasks.Task HandleRequest(IDictionary<String, Object> aEnvironment)
        {
            return HandleRequest(new HttpEnvironment(aEnvironment));
        }
    }
}
