/*
 * Topic maps one episode of a program from JSON. Program.GetTopics also builds a placeholder Topic
 * with an empty Id and zero Duration. Deserialize stores the client, and nothing else in this
 * class uses it.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn
{
    class Topic : ITopic, IDeserializable<TuneInClient>
    {
        public string Image { get; set; }
        [JsonProperty(PropertyName = "text")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "URL")]
        public string Link { get; set; }
        [JsonProperty(PropertyName = "guide_id")]
        public string Id { get; set; }
        /// <summary>
        /// topic_duration is read as an int and stays 0 when the field is absent.
        /// </summary>
        [JsonProperty(PropertyName = "topic_duration")]
        public int Duration { get; set; }
        [JsonProperty(PropertyName = "stream_type")]
        public string StreamType { get; set; }
        [JsonProperty(PropertyName = "subtext")]
        public string SubText { get; set; }

        public TuneInClient Client { get; set; }
        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
        }

        public override string ToString()
        {
            return $"Topic ({Title})";
        }
    }
}
