/*
 * Schedule maps one schedule slot from JSON. Describe uses the client from Deserialize to look up
 * the station. Convert formats the slot as a 12-hour UTC time, followed by its title and an HTML
 * line break. The placeholder entry made by Radio is returned unchanged.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;
using System;
using System.Threading.Tasks;

namespace CyreTro.TuneIn
{
    class Schedule : ISchedule, IDeserializable<TuneInClient>
    {
        public string Type { get; set; }
        [JsonProperty(PropertyName = "guide_id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "tz")]
        public string TimeZone { get; set; }
        [JsonProperty(PropertyName = "text")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "URL")]
        public string Link { get; set; }
        [JsonProperty(PropertyName = "start_UTC")]
        public DateTime StartUTC { get; set; }
        public string Image { get; set; }
        public DateTime Start { get; set; }
        public int Duration { get; set; }
        public string PresetId { get; set; }

        public TuneInClient Client { get; set; }
        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
        }

        public Task<IRadioRoot> Describe()
        {
            return Client.DescribeRadio(Id, Client.CancellationToken);
        }

        public override string ToString()
        {
            return $"Radio Schedule ({Title})";
        }

        public string Convert()
        {
            // The placeholder has no real start time, so its text is returned without a time or a
            // line break.
            if (Title == "No schedule information available for this station.")
                return Title;

            var time = StartUTC;
            // This converts to 12-hour form. Hour 13 gives 1 and hour 12 stays 12, but hour 0
            // stays 0, so 00:30 UTC prints as "00:30AM UTC".
            var hours = time.TimeOfDay.Hours >= 12 ? (time.TimeOfDay.Hours - 12) == 0 ? 12 : (time.TimeOfDay.Hours - 12) : time.TimeOfDay.Hours;
            var meridiem = time.TimeOfDay.Hours >= 12 ? "PM" : "AM";
            var scheduleTime = $"{hours.ToString("00")}:{time.TimeOfDay.Minutes.ToString("00")}{meridiem} UTC";
            // For a 13:05 start titled "News", this gives "01:05PM UTC - News<br>". The trailing
            // break lets entries be joined into HTML.
            return $"{scheduleTime} - {Title}<br>";
        }
    }
}
