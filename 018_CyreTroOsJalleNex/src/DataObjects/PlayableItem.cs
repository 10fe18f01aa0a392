
namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class PlayableItem
    {
        [JsonProperty("id", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Id { get; set; }
        
        [JsonProperty("type", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public PlayableItemType? Type { get; set; }
        
        [JsonProperty("provider", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Provider { get; set; }
        
        [JsonProperty("title", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Title { get; set; }
        
        [JsonProperty("artwork", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Artwork { get; set; }
        
        [JsonProperty("uri", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Uri { get; set; }
        
        [JsonProperty("artist", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<string> Artist { get; set; }
        
        [JsonProperty("composer", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<string> Composer { get; set; }
        
        [JsonProperty("conductor", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<string> Conductor { get; set; }
        
        [JsonProperty("genre", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<string> Genre { get; set; }
        
        [JsonProperty("albumTitle", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string AlbumTitle { get; set; }
        
        [JsonProperty("albumArtwork", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string AlbumArtwork { get; set; }
        
        [JsonProperty("albumArtist", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<string> AlbumArtist { get; set; }
        
        [JsonProperty("albumGenre", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<string> AlbumGenre { get; set; }
        
        [JsonProperty("year", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Year { get; set; }
        
        [JsonProperty("disc", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Disc { get; set; }
        
        [JsonProperty("discs", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Discs { get; set; }
        
        [JsonProperty("track", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Track { get; set; }
        
        [JsonProperty("tracks", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Tracks { get; set; }
        
        [JsonProperty("channels", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Channels { get; set; }
        
        [JsonProperty("bitDepth", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? BitDepth { get; set; }
        
        [JsonProperty("sampleRate", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? SampleRate { get; set; }
        
        [JsonProperty("bitRate", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? BitRate { get; set; }
        
        [JsonProperty("duration", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Duration { get; set; }
        
        [JsonProperty("mimeType", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string MimeType { get; set; }
        
        [JsonProperty("work", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Work { get; set; }
        
        [JsonProperty("movement", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Movement { get; set; }
        
        [JsonProperty("show", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Show { get; set; }
        
        [JsonProperty("episode", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Episode { get; set; }
        
        [JsonProperty("episodes", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Episodes { get; set; }
        
        [JsonProperty("author", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<string> Author { get; set; }
        
        [JsonProperty("narrator", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<string> Narrator { get; set; }
        
        [JsonProperty("performer", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<string> Performer { get; set; }
        
        [JsonProperty("publisher", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Publisher { get; set; }
        
        [JsonProperty("published", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Published { get; set; }
        
        [JsonProperty("website", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Website { get; set; }
        
        [JsonProperty("location", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Location { get; set; }
        
        [JsonProperty("details", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Details { get; set; }
        
        [JsonProperty("description", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Description { get; set; }
        
        [JsonProperty("rating", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Rating { get; set; }
        
        [JsonProperty("extensions", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Extensions { get; set; }

        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static PlayableItem FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<PlayableItem>(data);
        }
    }
}
