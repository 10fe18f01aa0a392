/*
 * Newsfeed slice of the app state: the current articles and the highest acknowledged campaign id.
 * The parameterless constructor starts with no articles and id 0. Json.NET deserialises through
 * the marked two-argument constructor.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace bravarex.Core.Settings.Newsfeed.Store
{
    public class NewsfeedState
    {
        public NewsfeedState()
        {
            NewsArticles = new NewsArticleState[] { };
            LastAcknowledgedCampaign = 0;
        }

        [JsonConstructor]
        public NewsfeedState(IEnumerable<NewsArticleState> newsArticles, uint lastIdAcknowledged)
        {
            NewsArticles = newsArticles;
            LastAcknowledgedCampaign = lastIdAcknowledged;
        }

        public IEnumerable<NewsArticleState> NewsArticles { get; set; }
        public uint LastAcknowledgedCampaign { get; set; }
    }
}
