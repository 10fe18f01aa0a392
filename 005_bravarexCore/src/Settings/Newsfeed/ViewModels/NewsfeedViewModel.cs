/*
 * Lists the newsfeed's articles as child view models and rebuilds them from the store whenever the
 * Newsfeed state key changes. Each rebuild disposes the previous children, then creates one per
 * store article in reverse order, and each child runs its own store subscription. Selecting an
 * article navigates into its page and then dispatches an acknowledgement for its id. Dispose ends
 * the parent subscription and disposes the current children.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Collections.Generic;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Newsfeed.Store;
using MvvmCross;
using MvvmCross.Commands;
using meldaTo;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Settings.Newsfeed.ViewModels
{
    public class NewsfeedViewModel : MoreViewModelBase<DefaultViewModelParams>, INewsfeedViewModel
    {
        private IDisposable newsfeedWatcher;
        private IReadOnlyList<NewsArticleViewModel> articles;

        public NewsfeedViewModel()
        {
            // Starting with an empty array lets UpdateState and Dispose iterate before the first
            // store update arrives.
            articles = new NewsArticleViewModel[0];

            newsfeedWatcher = store
                              .DistinctUntilChanged(state => new Utility.ReferenceWrapper<NewsfeedState>(state.Settings.Newsfeed))
                              .Subscribe(state => {
                                  try {
                                      UpdateState(state.Settings.Newsfeed);
                                  } catch (Exception e) {
                                      var log = Mvx.IoCProvider.Resolve<ILog>();
                                      log.With("NewsfeedViewModel", "ctr()").Write($"NewsfeedViewModel Subscribe error {e.Message}");
                                  }
                              });

            CommandSelect = new MvxCommand<NewsArticleViewModel>(article =>
            {
                NavigationService.NavigateInto("More", $"newsfeed?newsarticle={article.Id}");
                Dispatch(new NewsfeedSetCampaignAcknowledged(article.Id));
            });

            PageTitle = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("Settings.News", "News");
        }

        public override void OnInitialized()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                newsfeedWatcher?.Dispose();
                newsfeedWatcher = null;

                // Each child holds its own store subscription, so it has to be disposed here as
                // well.
                foreach (var article in articles)
                {
                    article.Dispose();
                }

                // Replacing the list means a second Dispose call does not dispose the same
                // children again.
                articles = new NewsArticleViewModel[0];
            }

            base.Dispose(disposing);
        }

        //Properties
        public IReadOnlyList<NewsArticleViewModel> NewsArticles { get => articles; set => SetProperty(ref articles, value); }

        public IMvxCommand<NewsArticleViewModel> CommandSelect { get; private set; }

        // Private methods
        private void UpdateState(NewsfeedState state)
        {
            // The old children are disposed before the list is replaced, which stops their
            // subscriptions from running alongside the new ones.
            foreach (var article in articles)
            {
                article.Dispose();
            }

            // A store list [A, B, C] is shown as [C, B, A]. Each child looks up its article by id,
            // so two store entries sharing an id both show the first match.
            NewsArticles = state.NewsArticles.Reverse().Select(a => new NewsArticleViewModel(a.Id)).ToList();
        }
        private void Dispatch(IAction action)
        {
            store.Dispatch(action);
        }

    }
}
