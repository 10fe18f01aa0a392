/*
 * Menu entry that opens the newsfeed page and shows a badge counting articles newer than the last
 * acknowledged campaign. It subscribes to the newsfeed slice of the store and recounts whenever
 * that slice changes. Dispose ends the subscription before base disposal.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

using bravarex.Core.Settings.Newsfeed.Store;
using bravarex.Core.Navigation;

using meldaTo;

using MvvmCross.Commands;

using CyreTro.Os.App;

using Redux;

namespace bravarex.Core.Settings.Newsfeed.ViewModels
{
    internal class NewsSettingsMenuItem : SettingsMenuItemBase
    {
        private const string kLocalizationKey = "Settings.News";
        private const string kLocalizationComment = "News";
        private readonly IDisposable storeSubscription;

        public NewsSettingsMenuItem(ILocalisedTextProvider textProvider, IStore<AppState> store, INavigationService navigationService)
            : base(textProvider.Text(kLocalizationKey, kLocalizationComment), ESettingsMenuItemType.Navigates, new MvxCommand(() => navigationService.NavigateInto("More", "newsfeed")))
        {
            // NewsfeedState does not override Equals, so DistinctUntilChanged skips only emissions
            // that carry the same slice object as before.
            storeSubscription = store
                .Select(state => state.Settings.Newsfeed)
                .DistinctUntilChanged()
                .Subscribe(newsfeedState =>
                       {
                           try
                           {
                               // Counts the articles whose Id exceeds LastAcknowledgedCampaign.
                               // Example: ids 3, 6 and 8 with 5 acknowledged give a badge of 2. A
                               // null article list throws, the error is logged, and the badge
                               // keeps its previous value.
                               BadgeCount = (uint)newsfeedState.NewsArticles.Count(article => article.Id > newsfeedState.LastAcknowledgedCampaign);
                           }
                           catch (Exception e)
                           {
                               MvvmCross.Mvx.IoCProvider.Resolve<ILog>().With("NewsSettingsMenuItem", "ctr()").Write($"Subscribe error {e.Message}");
                           }
                       });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                storeSubscription.Dispose();

            base.Dispose(disposing);
        }
    }
}
