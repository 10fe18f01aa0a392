/*
 * Body and Child map entries of a TuneIn browse response from JSON, with attributes renaming
 * fields such as guide_id and URL. Once Newtonsoft has filled them, Deserialize must be called
 * with the client. Deserialize stores the client on the body and on every child. BrowseInto and
 * Describe then use it to make follow-up requests. Calling them before Deserialize dereferences a
 * null Client.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.TuneIn
{
    public class Body : IBody, IDeserializable<TuneInClient>
    {
        public string Type { get; set; }
        public string Text { get; set; }
        [JsonProperty(PropertyName = "guide_id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "URL")]
        public string Link { get; set; }
        public string Key { get; set; }
        [JsonProperty(PropertyName = "current_track")]
        public string CurrentTrack { get; set; }
        public string Image { get; set; }
        public string Playing { get; set; }
        [JsonProperty(PropertyName = "is_preset")]
        public bool isPreset { get; set; }

        public List<Child> Children { get; set; }

        public override string ToString()
        {
            return $"Body ({Text})";
        }

        public Task<ISnapshot<IBody>> BrowseInto()
        {
            // When Link is null this returns a null task, not a completed one, so callers must
            // check the result before awaiting it.
            return Link == null ? null : Client.BrowseIntoBody(Link, Client.CancellationToken);
        }

        public Task<IRadioRoot> Describe()
        {
            // Describe looks up the radio by this entry's guide_id and uses the client's shared
            // cancellation token.
            return Client.DescribeRadio(Id, Client.CancellationToken);
        }

        #region IDeserializable<TuneInClient> Members

        public TuneInClient Client { get; set; }

        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;

            // A leaf body may carry no children list, so the null check lets Deserialize handle it
            // and set only its own Client.
            if (Children != null)
            {
                foreach (var item in Children)
                {
                    item.Deserialize(aClient);
                }
            }
        }

        #endregion IDeserializable<TuneInClient> Members
    }

    /// <summary>
    /// Child holds no nested list, so its Deserialize only stores the client, which Describe needs
    /// and which ChildToBody copies onto new bodies.
    /// </summary>
    public class Child : IChild, IDeserializable<TuneInClient>
    {
        public string Type { get; set; }
        public string Text { get; set; }
        [JsonProperty(PropertyName = "URL")]
        public string Link { get; set; }
        [JsonProperty(PropertyName = "guide_id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "genre_id")]
        public string Genre { get; set; }
        [JsonProperty(PropertyName = "show_id")]
        public string Show { get; set; }
        public int Bitrate { get; set; }
        public int Reliability { get; set; }
        public string Subtext { get; set; }
        public string Formats { get; set; }
        public string Item { get; set; }
        [JsonProperty(PropertyName = "current_track")]
        public string CurrentTrack { get; set; }
        [JsonProperty(PropertyName = "now_playing_id")]
        public string NowPlaying { get; set; }
        public string Image { get; set; }
        public string Playing { get; set; }
        [JsonProperty(PropertyName = "preset_id")]
        public string Preset { get; set; }
        /// <summary>
        /// If the JSON has no is_preset field, this keeps the bool default of false.
        /// </summary>
        [JsonProperty(PropertyName = "is_preset")]
        public bool isPreset { get; set; }

        public override string ToString()
        {
            return $"Child ({Text})";
        }

        public Task<IRadioRoot> Describe()
        {
            return Client.DescribeRadio(Id, Client.CancellationToken);
        }

        #region IDeserializable<TuneInClient> Members

        public TuneInClient Client { get; set; }

        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
        }

        #endregion IDeserializable<TuneInClient> Members
    }
}
