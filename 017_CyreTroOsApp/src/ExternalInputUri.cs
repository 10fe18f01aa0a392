using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The artwork URI of an external input (a source of a device): its type and system name under the special input URI.
    /// </summary>
    public static class ExternalInputUri
    {
        private static readonly string kPrefix = SpecialUri.MakeSpecialUri("input") + "/";

        public static string MakeUri(string type, string systemName)
        {
            return kPrefix + Uri.EscapeDataString(type ?? string.Empty) + "/" + Uri.EscapeDataString(systemName ?? string.Empty);
        }

        public static bool IsExternalInputUri(string uri)
        {
            return uri != null && uri.StartsWith(kPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// The system name in an external input URI; empty for any other text.
        /// </summary>
        public static string InputSystemName(string uri)
        {
            return IsExternalInputUri(uri) ? Uri.UnescapeDataString(uri.Substring(uri.LastIndexOf('/') + 1)) : string.Empty;
        }
    }
}
