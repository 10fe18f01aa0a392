/*
 * Folder maps one of the user's preset folders from JSON and keeps the client given to it by
 * Deserialize.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn
{
    class Folder : IFolder, IDeserializable<TuneInClient>
    {
        [JsonProperty(PropertyName = "text")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Link { get; set; }
        [JsonProperty(PropertyName = "guide_id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "is_default")]
        public bool isDefault { get; set; }

        public TuneInClient Client { get; set; }
        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
        }

        /// <summary>
        /// Empty returns null, which stands for "no folder id" wherever this property is used.
        /// </summary>
        public static string Empty { get { return null; } }

        public override string ToString()
        {
            return $"Folder ({Name} | {Id})";
        }
    }
}
