/*
 * Current JSON shape of a media datum, keeping tags as bare uint ids: TypeV2 lists the ids, and
 * MetadataV2 maps each tag id to its MediaValue. Reading prefers these fields and falls back to
 * the inherited V1 fields when they are absent, so JSON written in the V1 shape still loads; for
 * example {"Id":"x","Type":[{"Id":3}]} resolves tag 3 through the base.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    internal class SerializedMediaDatumV2 : SerializedMediaDatumV1
    {
        public SerializedMediaDatumV2()
        {
        }

        /// <summary>
        /// The base default constructor runs here, so the V1 Type and Metadata stay null and are
        /// left out of the JSON. A datum that yields the same tag id twice makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        public SerializedMediaDatumV2(IMediaDatum aMediaDatum)
        {
            Id = aMediaDatum.Id;
            if (aMediaDatum.Type != null)
            {
                TypeV2 = new List<uint>();
                foreach (ITag tag in aMediaDatum.Type)
                    TypeV2.Add(tag.Id);
            }
            if (aMediaDatum.Any())
            {
                MetadataV2 = new Dictionary<uint, MediaValue>();
                foreach (KeyValuePair<ITag, IMediaValue> pair in aMediaDatum)
                    MetadataV2.Add(pair.Key.Id, new MediaValue(pair.Value.Values));
            }
        }

        protected override ITag[] GetTypes(ITagManager aTagManager)
        {
            ITag[] datumTypes = null;
            if (TypeV2 != null)
                datumTypes = TypeV2.Select(t => aTagManager[t]).ToArray();
            else
                datumTypes = base.GetTypes(aTagManager);
            return datumTypes;
        }

        protected override MediaMetadata GetMediaMetadata(ITagManager aTagManager)
        {
            MediaMetadata datumMetadata = null;
            if (MetadataV2 != null)
            {
                datumMetadata = new MediaMetadata();
                foreach (KeyValuePair<uint, MediaValue> pair in MetadataV2)
                    datumMetadata.Add(aTagManager[pair.Key], pair.Value);
            }
            else
                datumMetadata = base.GetMediaMetadata(aTagManager);
            return datumMetadata;
        }

        public IList<uint> TypeV2 { get; set; }

        public IDictionary<uint, MediaValue> MetadataV2 { get; set; }
    }
}
