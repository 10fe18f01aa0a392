/*
 * Original JSON shape of a media datum: an Id, a Type list of tag objects, and a Metadata list
 * that pairs a tag object with a value object. Writing copies a datum into that shape, and
 * ToMediaDatum builds a MediaDatum by looking each tag id up in the tag manager. GetTypes,
 * GetMediaMetadata and the properties are virtual, so SerializedMediaDatumV2 can read its own
 * fields first and fall back to these.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace CyreTro.Os.App
{
    internal class SerializedMediaDatumV1
    {
        public SerializedMediaDatumV1()
        {
        }

        public SerializedMediaDatumV1(IMediaDatum aMediaDatum)
        {
            Id = aMediaDatum.Id;
            // Type and Metadata stay null when the datum has none, and the
            // NullValueHandling.Ignore attributes then leave them out of the JSON.
            if (aMediaDatum.Type != null)
            {
                Type = new List<SerializedTagV1>();
                foreach (ITag tag in aMediaDatum.Type)
                    Type.Add(new SerializedTagV1(tag));
            }
            if (aMediaDatum.Any())
            {
                Metadata = new List<KeyValuePair<SerializedTagV1, SerializedMediaValueV1>>();
                foreach (KeyValuePair<ITag, IMediaValue> pair in aMediaDatum)
                    Metadata.Add(new KeyValuePair<SerializedTagV1, SerializedMediaValueV1>(new SerializedTagV1(pair.Key), new SerializedMediaValueV1(pair.Value)));
            }
        }

        public virtual IMediaDatum ToMediaDatum(ITagManager aTagManager)
        {
            MediaMetadata datumMetadata = GetMediaMetadata(aTagManager);
            ITag[] datumTypes = GetTypes(aTagManager);
            // If the JSON has no metadata, the constructor without a metadata argument is used;
            // datumTypes may also be null here when Type was absent.
            if (datumMetadata == null)
                return new MediaDatum(Id, datumTypes);
            return new MediaDatum(datumMetadata, Id, datumTypes);
        }

        protected virtual ITag[] GetTypes(ITagManager aTagManager)
        {
            ITag[] datumTypes = null;
            if (Type != null)
                datumTypes = Type.Select(t => aTagManager[t.Id]).ToArray();
            return datumTypes;
        }

        protected virtual MediaMetadata GetMediaMetadata(ITagManager aTagManager)
        {
            MediaMetadata datumMetadata = null;
            if (Metadata != null)
            {
                datumMetadata = new MediaMetadata();
                foreach (KeyValuePair<SerializedTagV1, SerializedMediaValueV1> pair in Metadata)
                    datumMetadata.Add(aTagManager[pair.Key.Id], pair.Value.GetMediaValue());
            }
            return datumMetadata;
        }

        public virtual string Id { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public virtual IList<SerializedTagV1> Type { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public virtual IList<KeyValuePair<SerializedTagV1, SerializedMediaValueV1>> Metadata { get; set; }

    }
}
