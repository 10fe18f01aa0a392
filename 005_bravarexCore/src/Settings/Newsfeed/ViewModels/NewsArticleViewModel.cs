/*
 * Keeps one newsfeed article in step with the inherited store, re-reading it whenever the Newsfeed
 * state key changes. The constructor's subscription finds the article for campaignId, works out
 * whether it is acknowledged, and then raises change notifications for every property so bindings
 * re-read them. The getters read the cached articleState, and Dispose ends the subscription.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Newsfeed.Store;
using MvvmCross;
using meldaTo;

namespace bravarex.Core.Settings.Newsfeed.ViewModels
{
    public class NewsArticleViewModel : MoreViewModelBase<DefaultViewModelParams>, INewsArticleViewModel
    {
        private readonly IDisposable watcher;

        private NewsArticleState articleState;
        private bool acknowledged;

        public NewsArticleViewModel(uint campaignId)
        {
            // Updates pass only when the Newsfeed state, wrapped in Utility.ReferenceWrapper,
            // differs from the previous one, so other settings changes do not trigger a re-read.
            watcher = store
                      .DistinctUntilChanged(state => new Utility.ReferenceWrapper<NewsfeedState>(state.Settings.Newsfeed))
                      .Subscribe(state =>
                      {
                          try
                          {
                              // A campaign yields one article per matching advert, so several
                              // articles can share the id: the first of them is shown. First throws
                              // when the id is missing; the catch logs the error, and articleState
                              // keeps its previous value.
                              articleState = state.Settings.Newsfeed.NewsArticles.First(a => a.Id == campaignId);
                              // Campaign ids are compared by order, so everything up to the last
                              // acknowledged id counts as read: with LastAcknowledgedCampaign 7,
                              // article 5 or 7 is acknowledged and article 9 is not.
                              acknowledged = (articleState.Id <= state.Settings.Newsfeed.LastAcknowledgedCampaign);
                              this.RaiseAllPropertiesChanged();
                          }
                          catch (Exception e)
                          {
                              var log = Mvx.IoCProvider.Resolve<ILog>();
                              log.With("NewsArticleViewModel", "ctr()").Write($"Subscribe error {e}");
                          }
                      });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                watcher?.Dispose();
            }

            base.Dispose(disposing);
        }

        public override void OnInitialized()
        {
        }

        public uint Id => articleState.Id;
        public string Message => articleState.Message;
        /// <summary>
        /// Every read builds a new string: "a.html" becomes "a.html?dontcache=&lt;guid&gt;", while
        /// "a.html?x=1" becomes "a.html?x=1&amp;dontcache=&lt;guid&gt;".
        /// </summary>
        public string Uri => GenerateNonCachingUri(articleState.Uri);
        public bool Acknowledged => acknowledged;

        private string GenerateNonCachingUri(string uri)
        {
            var appendChar = (uri.IndexOf("?", StringComparison.Ordinal) == -1) ? "?" : "&";
            return $"{uri}{appendChar}dontcache={Guid.NewGuid()}";
        }
        
    }
}
