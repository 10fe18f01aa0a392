/*
 * Holds the image URLs for one item, read and written by Newtonsoft.Json under the keys small
 * through back. Medium, extralarge, mega and thumbnail ignore null values, so a null there is
 * skipped on read and left out on write. Small, large and back are always written.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    public class ContentImage : IContentImage
    {
        [JsonProperty("small")]
        public string Small { get; set; }

        [JsonProperty("medium", NullValueHandling = NullValueHandling.Ignore)]
        public string Medium { get; set; }

        [JsonProperty("large")]
        public string Large { get; set; }

        [JsonProperty("extralarge", NullValueHandling = NullValueHandling.Ignore)]
        public string Extralarge { get; set; }

        [JsonProperty("mega", NullValueHandling = NullValueHandling.Ignore)]
        public string Mega { get; set; }

        [JsonProperty("thumbnail", NullValueHandling = NullValueHandling.Ignore)]
        public string Thumbnail { get; set; }

        [JsonProperty("back")]
        public string Back { get; set; }
    }
}
