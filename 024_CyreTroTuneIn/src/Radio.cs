/*
 * Radio maps one station's description from JSON and keeps the client given to it by Deserialize.
 * GetSchedule requests the station's schedule only when hasSchedule is set. An empty or absent
 * schedule becomes a one-entry placeholder, which Schedule.Convert later recognises by its exact
 * title.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.TuneIn
{
    public class Radio : IRadio, IDeserializable<TuneInClient>
    {
        public string Subtext { get; set; }
        public int Bitrate { get; set; }
        public int Reliability { get; set; }
        public string Formats { get; set; }
        public string Slogan { get; set; }
        public string Frequency { get; set; }
        public string Band { get; set; }
        public string Location { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Language { get; set; }
        [JsonProperty(PropertyName = "detail_url")]
        public string TuneInURL { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Link { get; set; }
        [JsonProperty(PropertyName = "logo")]
        public string Image { get; set; }
        [JsonProperty(PropertyName = "tz")]
        public string TimeZone { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Text { get; set; }
        [JsonProperty(PropertyName = "mailing_address")]
        public string Address { get; set; }
        [JsonProperty(PropertyName = "twitter_id")]
        public string Twitter { get; set; }
        [JsonProperty(PropertyName = "current_song")]
        public string CurrentTrack { get; set; }
        [JsonProperty(PropertyName = "current_artist")]
        public string CurrentTrackArtist { get; set; }
        [JsonProperty(PropertyName = "guide_id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "call_sign")]
        public string CallSign { get; set; }
        [JsonProperty(PropertyName = "is_preset")]
        public bool isPreset { get; set; }
        [JsonProperty(PropertyName = "has_schedule")]
        public bool hasSchedule { get; set; }

        public override string ToString()
        {
            return $"Radio ({CallSign} | {Frequency}{Band})";
        }

        public TuneInClient Client { get; set; }
        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
        }

        public Task<ISnapshot<ISchedule>> GetSchedule()
        {
            if (hasSchedule)
                return Client.GetRadioSchedule(Id, Client.CancellationToken).ContinueWith<ISnapshot<ISchedule>>(t =>
                {
                    // A fetched schedule with Total 0 is replaced by the placeholder.
                    return t.Result.Total > 0 ? t.Result : CreateNoScheduleInfo();
                },
                Client.CancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);

            return Task.FromResult<ISnapshot<ISchedule>>(CreateNoScheduleInfo());
        }

        private ISnapshot<ISchedule> CreateNoScheduleInfo()
        {
            // This title must match, character for character, the string Schedule.Convert checks,
            // or the placeholder gets a time prefix.
            return new ListSnapshot<ISchedule>(new List<ISchedule> { new Schedule { Title = "No schedule information available for this station." } });
        }
    }
}
