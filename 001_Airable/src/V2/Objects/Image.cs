/*
 * Reads an image reference: its URL, plus a width and height taken from a two-entry "size" array
 * and left at 0 when that array is absent or too short.
 */
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Image
    {
        private static class Fields
        {
            public const string Url = "url";
            public const string Width = "width";
            public const string Height = "height";

            public const string Size = "size";
        }

        public Image(string url, uint width, uint height)
        {
            Url = url;
            Width = width;
            Height = height;
        }

        public string Url { get; }
        public uint Width { get; }
        public uint Height { get; }

        public static Image FromJson(JToken json)
        {
            if (json == null)
            {
                return null;
            }

            uint width = 0;
            uint height = 0;
            // The token must be a JSON object; the cast throws otherwise.
            JObject jObject = (JObject) json;
            if (jObject.ContainsKey(Fields.Size))
            {
                var size = (JArray) jObject[Fields.Size];
                // Example: "size": [640, 480] gives width 640 and height 480; [640] keeps both at
                // 0, and entries past the second are ignored.
                if (size.Count > 1)
                {
                    width = size[0].Value<uint>();
                    height = size[1].Value<uint>();
                }
            }

            Image result = new Image(
                json.Value<string>(Fields.Url),
                width,
                height
                );

            return result;
        }
    }

}
