/*
 * Describes numbered pages: a base URL, the current page number, and the list of available page
 * numbers from the "values" array.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class PaginationDetails
    {
        private static class Fields
        {
            public const string BaseUrl = "url";
            public const string CurrentPage = "current";
            public const string AvailablePages = "values";
        }

        public PaginationDetails(string baseUrl, uint currentPage, IReadOnlyList<uint> availablePages)
        {
            BaseUrl = baseUrl;
            CurrentPage = currentPage;
            AvailablePages = availablePages;
        }

        public string BaseUrl { get; }
        public uint CurrentPage { get;  }
        public IReadOnlyList<uint> AvailablePages { get;  }

        public static PaginationDetails FromJson(JToken json)
        {
            if (json == null)
            {
                return null;
            }

            // A missing "current" field reads as page 0, because Newtonsoft converts a missing
            // token to the type's default; each "values" entry is read as an unsigned number.
            return new PaginationDetails(
                json.Value<string>(Fields.BaseUrl),
                json.Value<uint>(Fields.CurrentPage),
                json.ParseArrayOf(
                    Fields.AvailablePages,
                    x => x.Value<uint>())
                );
        }
    }
}
