/*
 * Wraps one page of a listing: the parsed entries plus optional size, limit and offset details and
 * pagination data. FromJson builds the entries through the supplied deserializer and treats a
 * missing entries array as no collection at all, while details and pagination may be absent. The
 * derived properties read through those optional parts and fall back to 0, null or an empty list.
 * CanPage reports whether all three parts are present.
 */
using Airable.V2;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;

namespace Airable.V2.Objects
{
    public class AirableObjectCollection : IAirableObjectCollection
    {
        private static class Fields
        {
            public const string Entries = @"entries";
            public const string CollectionDetails = @"collection";
            public const string Pagingation = @"pagination";
        }

        public AirableObjectCollection(IReadOnlyList<IAirableObject> entries, CollectionDetails details, Pagination pagination)
        {
            this.Entries = entries;
            this.CollectionDetails = details;
            this.Pagination = pagination;
        }

        public CollectionDetails CollectionDetails { get; }
        public Pagination Pagination { get; }

        /// <summary>
        /// Paging needs entries, details and pagination together; if any one is missing, only the
        /// current entries are available.
        /// </summary>
        public bool CanPage
        {
            get
            {
                return this.Entries != null
                && this.CollectionDetails != null
                && this.Pagination != null;
            }
        }

        public IReadOnlyList<IAirableObject> Entries { get; }

        public uint TotalNumberOfItems
        {
            get
            {
                // Total item count from the collection details; 0 when details are absent, which
                // looks the same as an empty listing.
                return (this.CollectionDetails?.Size ?? 0);
            }
        }

        public uint AirablePageSize
        {
            get
            {
                return (this.CollectionDetails?.Limit ?? 0);
            }
        }

        public string BasePagingUrl
        {
            get
            {
                return (this.Pagination?.Details?.BaseUrl);
            }
        }

        public IReadOnlyList<uint> AvailablePageNumbers
        {
            get
            {
                // Returns an empty list rather than null when pagination data is missing.
                return (this.Pagination?.Details?.AvailablePages ?? Array.Empty<uint>());
            }
        }

        public static AirableObjectCollection FromJson(JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

            IReadOnlyList<IAirableObject> entries = json.ParseArrayOfAirableObjects(Fields.Entries, objectDeserializer);

            // Without entries the whole collection is discarded, so parents such as Album get null
            // instead of an empty collection.
            if (entries == null)
            {
                return null;
            }

            CollectionDetails collectionDetails = CollectionDetails.FromJson(json[Fields.CollectionDetails]);
            Pagination pagination = Pagination.FromJson(json[Fields.Pagingation]);

            return new AirableObjectCollection(entries, collectionDetails, pagination);
        }
    }
}
