using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App.Pins
{
    public static class PinHelpers
    {
        public const string kFilter = "filter";
        public const string kTokenId = "tokenId";
        public const string kPath = "path";
        public const string kResponse = "response";
        public const string kUdn = "udn";
        public const string kMeId = "me";

        /// <summary>
        /// Passing this null token sends BuildUri down its version 1 branch.
        /// </summary>
        private const string kNoTokenId = null;

        /// <summary>
        /// Keys and values are joined into the URI as given, so callers can escape values with this
        /// first.
        /// </summary>
        public static string EncodeUrl(string url)
        {
            return Uri.EscapeDataString(url);
        }

        public static string BuildPinUri(string mode, ITag type, string itemId, Dictionary<string, string> query = null)
        {
            return BuildPinUri(mode, type.ToPinType(), itemId, query);
        }

        public static string BuildPinUri(string mode, EPinType type, string itemId, Dictionary<string, string> query = null)
        {
            return BuildUri(mode, type.ToTypeString(), itemId, kNoTokenId, query);
        }

        public static string BuildPinUri(string mode, EPinType type, Dictionary<string, string> query)
        {
            return BuildUri(mode, type.ToTypeString(), null, kNoTokenId, query);
        }

        public static string BuildPinUriV2(string mode, ITag type, string itemId, string tokenId, Dictionary<string, string> query = null)
        {
            return BuildPinUriV2(mode, type.ToPinType(), itemId, tokenId, query);
        }

        public static string BuildPinUriV2(string mode, EPinType type, string itemId, string tokenId, Dictionary<string, string> query = null)
        {
            return BuildUri(mode, type.ToTypeString(), itemId, tokenId, query);
        }

        public static string BuildPinUriV2(string mode, EPinType type, string tokenId, Dictionary<string, string> query)
        {
            return BuildUri(mode, type.ToTypeString(), null, tokenId, query);
        }

        /// <summary>
        /// The caller's dictionary is used directly, so the id, version and token entries are added
        /// to it. Dictionary.Add throws ArgumentException if the query already holds "id",
        /// "trackId", "version" or "token".
        /// </summary>
        private static string BuildUri(string mode, string type, string itemId, string tokenId, Dictionary<string, string> additionalQuery)
        {
            // track type uses the trackId key for the item ID in the uri
            string IDKey = type == EPinType.Track.ToTypeString() ? "trackId" : "id";

            // Build the query which is made up of key values pulled from a dictionary
            var query = (additionalQuery == null) ? new Dictionary<string, string>() : additionalQuery;
            if (itemId != null)
            {
                query.Add(IDKey, itemId);
            }
            else
            {
                Do.Assert(additionalQuery != null, "Both itemId and query were null so can't construct a valid pin Uri");
            }

            // A null or empty token selects case 1, adding only version=1. Any other token selects
            // case 2, adding version=2 and token=<tokenId>.
            switch (string.IsNullOrEmpty(tokenId) ? 1 : 2)
            {
                case 1:
                    query.Add("version", "1");
                    break;
                case 2:
                    query.Add("version", "2");
                    query.Add("token", tokenId);
                    break;
            }
            var queryString = query.Select(x => x.Key + "=" + x.Value);

            // Construct the uri
            var uri = mode + "://" + type + "?" + string.Join("&", queryString);

            return uri;
        }
    }
}
