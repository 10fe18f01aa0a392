/*
 * Converts media datums to and from JSON with Newtonsoft.Json, passing a MediaDatumJsonConverter
 * built from the given tag manager into each call. Null or empty input gives null, except
 * DeserializeDatums, which gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace bravarex.Core.Support.Extensions
{
    public static class TagManagerExtensions
    {
        public static IMediaDatum DeserializeDatum(this ITagManager tagManager, string aDatumJson) {
            if (!string.IsNullOrEmpty(aDatumJson)) {
                return JsonConvert.DeserializeObject<MediaDatum>(aDatumJson, new MediaDatumJsonConverter(tagManager));
            }
            return null;
        }

        public static string SerializeDatum(this ITagManager tagManager, IMediaDatum aDatum) {
            if (aDatum != null) {
                return JsonConvert.SerializeObject(aDatum, new MediaDatumJsonConverter(tagManager));
            }
            return null;
        }

        public static IList<IMediaDatum> DeserializeDatums(this ITagManager tagManager, string aDatumsJson) {
            if (!string.IsNullOrEmpty(aDatumsJson)) {
                // Deserialises concrete MediaDatum objects, then casts them into a fresh list of
                // IMediaDatum.
                return JsonConvert.DeserializeObject<List<MediaDatum>>(aDatumsJson, new MediaDatumJsonConverter(tagManager)).Cast<IMediaDatum>().ToList();
            }
            return new List<IMediaDatum>();
        }

        public static string SerializeDatums(this ITagManager tagManager, IList<IMediaDatum> aDatums) {
            if (aDatums != null) {
                // The whole list is written as one JSON array, using the same converter as the
                // single-datum methods.
                return JsonConvert.SerializeObject(aDatums, new MediaDatumJsonConverter(tagManager));
            }
            return null;
        }
    }
}
