/*
 * ProgramRoot and Program map a station's program list from JSON. Deserialize on the root hands
 * the client to each program, and it needs a non-null Body, since foreach over null throws.
 * GetTopics fetches a program's episodes only when the program says it has them. It swaps an empty
 * or absent result for a single placeholder topic, so callers always get at least one entry.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;
using System.Threading.Tasks;

namespace CyreTro.TuneIn
{
    public class ProgramRoot : IProgramRoot, IDeserializable<TuneInClient>
    {
        public Head Head { get; set; }
        public List<Program> Body { get; set; }
        public TuneInClient Client { get; set; }
        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
            foreach (var item in Body)
            {
                item.Deserialize(aClient);
            }
        }
    }

    public class Program : IProgram, IDeserializable<TuneInClient>
    {
        public string Title { get; set; }
        public string Hosts { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Language { get; set; }
        public DateTime Start { get; set; }
        public string Duration { get; set; }
        [JsonProperty(PropertyName = "twitter_id")]
        public string Twitter { get; set; }
        [JsonProperty(PropertyName = "guide_id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Link { get; set; }
        [JsonProperty(PropertyName = "start_utc")]
        public DateTime StartUTC { get; set; }
        [JsonProperty(PropertyName = "is_preset")]
        public bool isPreset { get; set; }
        [JsonProperty(PropertyName = "has_topics")]
        public bool hasTopics { get; set; }
        [JsonProperty(PropertyName = "detail_url")]
        public string TuneInURL { get; set; }

        public TuneInClient Client { get; set; }
        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
        }

        public Task<ISnapshot<ITopic>> GetTopics()
        {
            // Without hasTopics no request is made, and a completed task holding the placeholder
            // is returned.
            if (hasTopics)
                return Client.GetProgramTopics(Id, Client.CancellationToken).ContinueWith<ISnapshot<ITopic>>(t =>
                {
                    var topics = t.Result;
                    // A fetched snapshot with Total 0 is swapped for the placeholder, so the
                    // caller sees a count of 1, not 0.
                    return topics.Total > 0 ? topics : CreateNoTopicsSnapshot();
                }, 
            Client.CancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            return Task.FromResult<ISnapshot<ITopic>>(CreateNoTopicsSnapshot());
        }

        private ISnapshot<ITopic> CreateNoTopicsSnapshot()
        {
            // The placeholder has an empty Id and a Duration of 0, which marks it as having no
            // playable episode.
            return new ListSnapshot<ITopic>(new List<ITopic> { new Topic { Title = "No podcasts available", Id = string.Empty, SubText = string.Empty, Duration=0 } });
        }

        public override string ToString()
        {
            return $"Program ({Title})";
        }
    }
}
