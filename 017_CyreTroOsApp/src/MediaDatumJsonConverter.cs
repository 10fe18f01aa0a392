/*
 * Plugs media datums into Json.NET. Any type assignable to IMediaDatum is written in the
 * SerializedMediaDatumV2 shape, which stores tags only by numeric id. Reading turns those ids back
 * into tags using the tag manager given at construction. The DTO classes do not implement
 * IMediaDatum, so this converter is not applied to them again while they are read or written.
 */
using System;

using Newtonsoft.Json;

using System.Reflection;

namespace CyreTro.Os.App
{
    public class MediaDatumJsonConverter : JsonConverter
    {
        private readonly ITagManager iTagManager;

        /// <summary>
        /// Only ReadJson uses this; writing needs no tag manager because the datum's tags already
        /// carry their ids.
        /// </summary>
        public ITagManager TagManager { get { Do.Assert(iTagManager != null); return iTagManager; } }

        public MediaDatumJsonConverter(ITagManager aTagManager)
            : base()
        {
            iTagManager = aTagManager;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(IMediaDatum).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            return serializer.Deserialize<SerializedMediaDatumV2>(reader).ToMediaDatum(TagManager);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value != null)
                serializer.Serialize(writer, new SerializedMediaDatumV2(value as IMediaDatum));
            else
                writer.WriteNull();
        }
    }
}
