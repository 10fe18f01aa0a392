using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.MediaEndpoint.Support
{
    public static class UriBuilderExtensions
    {
        /// <summary>
        /// Replaces the query with the given parameters, keys and values escaped, e.g. {a: "x y"} gives "a=x%20y".
        /// </summary>
        public static void SetQueryParameters(this UriBuilder builder, IDictionary<string, string> parameters)
        {
            builder.Query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
        }
    }
}
