/*
 * Holds a tag array as metadata; the array is stored as given, not copied.
 */
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    public class TidalMediaMetadata : ITidalMediaMetadata
    {
        public TidalMediaMetadata(string[] tags)
        {
            Tags = tags;
        }

        public string[] Tags { get; }
    }
}
