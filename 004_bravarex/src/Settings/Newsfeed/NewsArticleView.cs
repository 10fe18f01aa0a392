/*
 * Shows one news article in a WebView, with a spinner during page loads. The WebView client
 * reports load start and finish, which show and hide the spinner, and asks OnUriChanged about each
 * navigation. Loading begins when the view model's Uri changes, and links to other paths are
 * handed off outside the app.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using bravarex.Common;
using bravarex.Core.Settings.Newsfeed.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;

namespace bravarex.Settings.Newsfeed
{
    internal class NewsArticleView : BaseFragment<INewsArticleViewModel>
    {
        private WebView webView;
        private ProgressBar loadingSpinner;
        private PeldevioWebViewClient webViewClient;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_settings_news_article, container, attachToRoot: false);

            loadingSpinner = view.FindViewById<ProgressBar>(Resource.Id.prog_holder);
            webView = view.FindViewById<WebView>(Resource.Id.web_news_article);

            webViewClient = new(OnPageLoadStarted, OnPageLoadFinished, OnUriChanged);
            webView.SetWebViewClient(webViewClient);

            // Bottom padding equals the now_playing_bar_height dimension; GetDimension returns
            // pixels as a float and the cast truncates, so 56.7 becomes 56.
            view.SetPadding(0, 0, 0, (int)Context.Resources.GetDimension(Resource.Dimension.now_playing_bar_height));

            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers) => propertyChangeHandlers.Add(nameof(ViewModel.Uri), UpdateArticleUrl);

        private void OnPageLoadStarted()
        {
            if (loadingSpinner is not null)
            {
                loadingSpinner.Visibility = ViewStates.Visible;
            }
        }

        private void OnPageLoadFinished()
        {
            if (loadingSpinner is not null)
            {
                loadingSpinner.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Returning true consumes the navigation, and false lets the WebView load it. Only
        /// AbsolutePath is compared, so a link that differs from the article's address only in
        /// host, query or fragment stays in the WebView, while "/news/2" opened from "/news/1" is
        /// launched outside the app. With no view model, no Uri or no Context, the WebView loads
        /// it.
        /// </summary>
        private bool OnUriChanged(Uri uri)
        {
            if (ViewModel is null || ViewModel.Uri is null)
            {
                return false;
            }

            var originalUri = new Uri(ViewModel.Uri);
            if (originalUri.AbsolutePath != uri.AbsolutePath)
            {
                if (Context is not null)
                {
                    Context.LaunchIntentWithUri(uri.AbsoluteUri);
                    return true; // consume the url loading and launch it outside this app
                }
            }
            return false;
        }

        private void UpdateArticleUrl()
        {
            if (webView is not null)
            {
                webView.LoadUrl(ViewModel.Uri);
            }
        }

        protected override string PageTitle => ViewModel?.PageTitle;
    }
}
