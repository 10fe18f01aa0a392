/*
 * Reducer for the newsfeed slice. It clears the articles at startup, replaces them on request, and
 * raises the last acknowledged campaign id. Whenever the result is a new state object, that id is
 * written to the application settings.
 */
using bravarex.Core.Settings.Store;

using Redux;
using Core.Common.Redux;

namespace bravarex.Core.Settings.Newsfeed.Store
{
    public class NewsfeedReducer
    {
        private readonly IApplicationSettings fallbackSettings;

        public NewsfeedReducer(IApplicationSettings fallbackSettings)
        {
            this.fallbackSettings = fallbackSettings;
        }

        public NewsfeedState Reduce(NewsfeedState state, IAction action)
        {
            var ret = state;

            switch (action)
            {
                case PrepareForStartup a:
                    ret = PrepareForStartup(state, a);
                    break;
                case NewsfeedSetNewsArticles a:
                    ret = NewsfeedSetNewsArticles(state, a);
                    break;
                case NewsfeedSetCampaignAcknowledged a:
                    ret = NewsfeedSetCampaignAcknowledged(state, a);
                    break;
            }
            // This is a reference comparison, because NewsfeedState defines no equality. Any new
            // object, including the one built at startup, triggers a settings write even when the
            // id is unchanged.
            if (ret != state)
                UpdateSettings(ret);
            return ret;
        }

        // Clear the newsfeed on startup. This effectively starts with an empty list
        // at app launch.
        private NewsfeedState PrepareForStartup(NewsfeedState state, PrepareForStartup a)
        {
            return new NewsfeedState(new NewsArticleState[] {}, state.LastAcknowledgedCampaign);
        }

        private NewsfeedState NewsfeedSetNewsArticles(NewsfeedState state, NewsfeedSetNewsArticles action)
        {
            return new NewsfeedState(action.NewsArticles, state.LastAcknowledgedCampaign);
        }

        private NewsfeedState NewsfeedSetCampaignAcknowledged(NewsfeedState state, NewsfeedSetCampaignAcknowledged action)
        {
            // Only moves the id forward. Example: with 5 stored, id 7 gives a new state holding 7
            // and a settings write, while id 3 or 5 returns the same state and nothing is written.
            if (action.Id > state.LastAcknowledgedCampaign)
                return new NewsfeedState(state.NewsArticles, action.Id);
            return state;
        }

        private void UpdateSettings(NewsfeedState state)
        {
            fallbackSettings.LastAcknowledgedCampaign = state.LastAcknowledgedCampaign;
        }
    }
}
