using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// What a media endpoint offers, read from the attributes it advertises.
    /// </summary>
    public static class ProxyMediaEndpointExtensions
    {
        public static bool SupportsList(this IProxyMediaEndpoint aEndpoint)
        {
            return aEndpoint.Attributes.Contains("List");
        }

        public static bool SupportsSearch(this IProxyMediaEndpoint aEndpoint)
        {
            return aEndpoint.Attributes.Contains("Search");
        }

        public static bool SupportsTabs(this IProxyMediaEndpoint aEndpoint)
        {
            return aEndpoint.Attributes.Contains("Tabs");
        }

        /// <summary>
        /// True for an endpoint served by a media server device rather than by a service.
        /// </summary>
        public static bool IsDevice(this IProxyMediaEndpoint aEndpoint)
        {
            return aEndpoint.Attributes.Contains("Device");
        }
    }
}
