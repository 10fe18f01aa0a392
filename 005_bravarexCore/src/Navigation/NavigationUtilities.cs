/*
 * Splits routes into segments and segments into a path plus a query map, and joins them back.
 * RouteSegmentDescription gives segments value equality that ignores query order, which the router
 * uses to match close hints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace bravarex.Core.Navigation
{
    public struct RouteSegmentDescription : IEquatable<RouteSegmentDescription>
    {
        public RouteSegmentDescription(string path, IReadOnlyDictionary<string, string> query)
        {
            Path = path;
            Query = query;
        }

        public string Path { get; }

        public IReadOnlyDictionary<string, string> Query { get; }

        /// <summary>
        /// The paths must match, then the key sets must be the same (equal counts and an empty
        /// symmetric difference), then every value must match. So "a?x=1&amp;y=2" equals
        /// "a?y=2&amp;x=1" but not "a?x=1".
        /// </summary>
        public bool Equals(RouteSegmentDescription other)
        {
            if (Path != other.Path) return false;

            if (Query.Count != other.Query.Count) return false;

            var localSet = new HashSet<string>(Query.Keys);
            var otherSet = new HashSet<string>(other.Query.Keys);
            localSet.SymmetricExceptWith(otherSet);

            if (localSet.Count != 0) return false;

            foreach (var queryKey in Query.Keys)
            {
                var localValue = Query[queryKey];
                var otherValue = other.Query[queryKey];
                if (localValue != otherValue) return false;
            }

            return true;
        }
    }

    public static class RouteHelpers
    {
        private const char kRouteSeperator = '/';
        private const char kQuerySeperator = '?';
        
        /// <summary>
        /// Null or empty input gives no segments; otherwise this is a plain split on '/', so
        /// "rooms/details" gives two segments and "a//b" keeps an empty one between them.
        /// </summary>
        internal static string[] GetRouteSegments(string route)
        {
            if (string.IsNullOrEmpty(route))
                return new string[0];

            return route.Split(kRouteSeperator);
        }

        internal static RouteSegmentDescription DescribeRoute(string routeSegment)
        {
            if (string.IsNullOrEmpty(routeSegment)) return new RouteSegmentDescription(string.Empty, new Dictionary<string, string>());

            var path = string.Empty;
            IReadOnlyDictionary<string, string> query = new Dictionary<string, string>();

            // The path is the text before the first '?', and the query is parsed from the text
            // after it, up to any second '?'.
            var segments = routeSegment.Split(kQuerySeperator);

            path = segments[0];

            if (segments.Length > 1)
                query = Lri.ParseQuery(segments[1].Replace(kQuerySeperator.ToString(), string.Empty))as Dictionary<string, string>;

            Do.Assert(query != null, "Cast failed in response to Lri.ParseQuery");
            return new RouteSegmentDescription(path, query);
        }
        
        internal static string BuildRoute(string baseRoute, params string[] segments)
        {
            // With no segments the base route comes back unchanged. Otherwise it becomes the first
            // segment, so BuildRoute("bravarex", "a", "b") gives "bravarex/a/b".
            if (segments.Length == 0) return baseRoute;

            var finalRoute = new List<string>(segments.Length + 1) {baseRoute};
            finalRoute.AddRange(segments);

            return BuildRoute(finalRoute);
        }

        /// <summary>
        /// Inverse of GetRouteSegments: joins with '/', and an empty sequence gives an empty
        /// string.
        /// </summary>
        internal static string BuildRoute(IEnumerable<string> segments)
        {
            return string.Join(kRouteSeperator.ToString(), segments);
        }

        /// <summary>
        /// Pairs become key=value joined by '&amp;', with no leading '?' and no escaping; no
        /// parameters give an empty string.
        /// </summary>
        internal static string BuildQuery(IReadOnlyDictionary<string, string> queryParams)
        {
            switch (queryParams.Count)
            {
                case 0 :
                    return string.Empty;

                case 1 :
                    var pair = queryParams.Single();
                    return $"{pair.Key}={pair.Value}";

                default:
                    return string.Join("&", queryParams.Select(x => $"{x.Key}={x.Value}"));
            }
        }
    }
}
