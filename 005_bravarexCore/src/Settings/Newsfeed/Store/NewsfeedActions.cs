/*
 * Newsfeed data types. One type is an article record; the two actions, both handled by
 * NewsfeedReducer, either replace the whole article list or record an acknowledged campaign id.
 */
using System.Collections.Generic;

using Core.Common.Redux;

namespace bravarex.Core.Settings.Newsfeed.Store
{
    public class NewsArticleState
    {
        public NewsArticleState(uint id, string message, string uri)
        {
            Id = id;
            Message = message;
            Uri = uri;
        }

        public uint Id { get; private set; }
        public string Message { get; set; }
        public string Uri { get; private set; }
    }

    public class NewsfeedSetNewsArticles : Redux.IAction
    {
        public NewsfeedSetNewsArticles(IEnumerable<NewsArticleState> newsArticles)
        {
            NewsArticles = newsArticles;
        }

        public IEnumerable<NewsArticleState> NewsArticles { get; set; }
    }

    /// <summary>
    /// The reducer compares Id with LastAcknowledgedCampaign and only ever raises the stored value.
    /// </summary>
    public class NewsfeedSetCampaignAcknowledged : Redux.IAction
    {
        public NewsfeedSetCampaignAcknowledged(uint id)
        {
            Id = id;
        }

        public uint Id { get; set; }
    }
}
