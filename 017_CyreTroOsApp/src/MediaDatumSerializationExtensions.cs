/*
 * Entry points that turn datums into JSON text and back for a given tag manager, each call
 * building a new MediaDatumJsonConverter bound to it. Empty input is not an error: a null or empty
 * string reads as a null datum or an empty list. A null datum or list writes as a null string, not
 * the JSON literal "null".
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace CyreTro.Os.App
{
    public static class MediaDatumSerializationExtensions
    {
        public static IMediaDatum DeserializeDatum(this ITagManager aTagManager, string aDatumJson)
        {
            if (string.IsNullOrEmpty(aDatumJson))
                return null;
            return JsonConvert.DeserializeObject<MediaDatum>(aDatumJson, new MediaDatumJsonConverter(aTagManager));
        }

        public static string SerializeDatum(this ITagManager aTagManager, IMediaDatum aDatum)
        {
            if (aDatum == null)
                return null;
            return JsonConvert.SerializeObject(aDatum, new MediaDatumJsonConverter(aTagManager));
        }

        public static IList<IMediaDatum> DeserializeDatums(this ITagManager aTagManager, string aDatumsJson)
        {
            if (string.IsNullOrEmpty(aDatumsJson))
                return new List<IMediaDatum>();
            // Elements are read as MediaDatum so the converter handles each one; for example "[]"
            // gives an empty list.
            return JsonConvert.DeserializeObject<List<MediaDatum>>(aDatumsJson, new MediaDatumJsonConverter(aTagManager)).Cast<IMediaDatum>().ToList();
        }

        public static string SerializeDatums(this ITagManager aTagManager, IList<IMediaDatum> aDatums)
        {
            if (aDatums == null)
                return null;
            return JsonConvert.SerializeObject(aDatums, new MediaDatumJsonConverter(aTagManager));
        }
    }
}
