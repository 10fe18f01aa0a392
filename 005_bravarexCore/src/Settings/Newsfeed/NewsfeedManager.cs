/*
 * Builds the news article list by combining campaigns from a NewsfeedChecker with the current
 * target list from NewsfeedTargets, then dispatches the result to the Redux store. Each callback
 * saves its latest value in a field. It calls Update only when both fields are non-null, so
 * whichever source reports second triggers the first dispatch. After that, a report from either
 * source rebuilds the whole list. Dispose releases the checker, the watcher and the targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using bravarex.Core.Settings.Newsfeed.Store;
using cyneLix;
using Microsoft.Maui.Devices;
using MvvmCross;
using CyreTro.Os.App;
using CyreTro.Xen;
using meldaTo;
using Redux;

namespace bravarex.Core.Settings.Newsfeed
{
    public class NewsfeedManager : IDisposable
    {
        private readonly IStore<AppState> store;

        private readonly NewsfeedChecker checker;
        private readonly NewsfeedTargets targets;
        private readonly IDisposable targetsWatcher;
        private IEnumerable<string> targetList;
        private IEnumerable<Campaign> campaigns;

        private static TimeSpan kUpdateInterval = TimeSpan.FromDays(1);
        private const uint kVersion = 1;

        public NewsfeedManager(IWatchableThread thread, IStandardHouse house, ISystemInfo systemInfo, INewsfeedEndpoint endpoint, ILog log)
        {
            store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            checker = new NewsfeedChecker(thread, endpoint, kUpdateInterval, kVersion, log, campaigns =>
            {
                this.campaigns = campaigns;
                if (this.targetList != null && campaigns != null)
                {
                    Update(campaigns, this.targetList);
                }
            });
            targets = new NewsfeedTargets(thread, house, systemInfo, log);
            // Holding the watcher keeps this callback registered until Dispose releases it.
            targetsWatcher = targets.Current.CreateWatcher(targetList =>
            {
                this.targetList = targetList;
                if (this.campaigns != null && targetList != null)
                {
                    Update(this.campaigns, targetList);
                }
            });
            checker.Start();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                checker.Dispose();
                targetsWatcher.Dispose();
                targets.Dispose();
            }
        }

        /// <summary>
        /// Only active campaigns contribute. Each advert whose Matches accepts the targets becomes
        /// one article with the campaign id, the campaign's localised message for that advert and
        /// the advert's Uri.
        /// </summary>
        private void Update(IEnumerable<Campaign> campaigns, IEnumerable<string> targets)
        {
            var adverts = new List<NewsArticleState>();
            foreach (var campaign in campaigns)
            {
                if (campaign.Active)
                {
                    var matchedAdverts = campaign.Adverts.Where(ad => ad.Matches(targets));
                    if (matchedAdverts != null)
                    {
                        foreach (var matchedAdvert in matchedAdverts)
                        {
                            adverts.Add(new NewsArticleState(campaign.CampaignId, campaign.GetLocalisedMessage(matchedAdvert), matchedAdvert.Uri));
                        }
                    }
                }
            }
            // The list is dispatched even when no advert matched, so an empty list still reaches
            // the store.
            Dispatch(new NewsfeedSetNewsArticles(adverts));
        }

        private void Dispatch(IAction action)
        {
            store.Dispatch(action);
        }
    }
}
