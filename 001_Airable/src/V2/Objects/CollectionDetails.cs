/*
 * Holds the size, limit and offset of a paged collection read from a JSON object;
 * AirableObjectCollection exposes size as the total item count and limit as the page size.
 */
using Airable.V2;

using Newtonsoft.Json.Linq;


namespace Airable.V2.Objects
{
    public class CollectionDetails
    {
        private static class Fields
        {
            public const string Size = @"size";
            public const string Limit = @"limit";
            public const string Offset = @"offset";
        }

        public CollectionDetails(uint size, uint limit, uint offset)
        {
            this.Size = size;
            this.Limit = limit;
            this.Offset = offset;
        }

        public uint Size { get; }
        public uint Limit { get; }
        public uint Offset { get; }

        public static CollectionDetails FromJson(JToken json)
        {
            if (json == null)
            {
                return null;
            }

            // Missing fields read as 0, and a negative value makes the uint conversion throw.
            uint size = json.Value<uint>(Fields.Size);
            uint limit = json.Value<uint>(Fields.Limit);
            uint offset = json.Value<uint>(Fields.Offset);

            return new CollectionDetails(size, limit, offset);
        }
    }
}
