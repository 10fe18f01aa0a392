/*
 * Holds paging links for a result set: next and previous URLs, plus optional page details from the
 * "pages" field. Missing links stay null, and null JSON gives no pagination at all.
 */
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Pagination
    {
        private static class Fields
        {
            public const string NextUrl = "next";
            public const string PrevUrl = "prev";
            public const string Details = "pages";
        }

        public Pagination(string next, string prev, PaginationDetails details)
        {
            NextUrl = next;
            PrevUrl = prev;
            Details = details;
        }

        public string NextUrl { get; }
        public string PrevUrl { get; }
        public PaginationDetails Details { get; }

        /// <summary>
        /// When "pages" is absent, PaginationDetails returns null for the details.
        /// </summary>
        public static Pagination FromJson(JToken json)
        {
            if (json == null)
            {
                return null;
            }

            return new Pagination(
                json.Value<string>(Fields.NextUrl),
                json.Value<string>(Fields.PrevUrl),
                PaginationDetails.FromJson(json[Fields.Details]));
        }

    }

}
