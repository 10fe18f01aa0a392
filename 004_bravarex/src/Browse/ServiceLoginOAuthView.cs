/*
 * Shows a web sign-in page inside a fragment and reports navigations back to the view model.
 * OnCreateView inflates the layout, sets up the WebView, and gives it a PeldevioWebViewClient
 * built from three of this fragment's callbacks. OnStart asks the view model for the login URL
 * asynchronously, and UpdateLoginUrl loads that URL on the main thread. The load start and finish
 * callbacks show and hide the progress indicator. Each URL passed to ShouldOverrideUrlLoading goes
 * to the view model's Finish. LoginTitle changes are routed to UpdatePageTitle, which writes to
 * pageTitle only when that field is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using AndroidX.Core.Content;

using Google.Android.Material.ProgressIndicator;

using bravarex.Common;
using bravarex.Controls;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Support.Extensions;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Browse
{
    internal class ServiceLoginOAuthView : BaseFragment<IOAuthLoginViewModel>
    {
        private WebView webView;
        private TextView pageTitle;
        private PeldevioWebViewClient webViewClient;
        private CircularProgressIndicator progressIndicator;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.view_browse_oauth_login, container, false);

            webView = view.FindViewById<WebView>(Resource.Id.WebViewLogin);
            progressIndicator = view.FindViewById<CircularProgressIndicator>(Resource.Id.ProgressIndicatorLoading);

            // The client holds no reference to the fragment beyond these three delegates, so page
            // events reach this class only through them.
            webViewClient = new PeldevioWebViewClient(OnPageLoadStarted, OnPageLoadFinished, ShouldOverrideUrlLoading);

            webView.SetWebViewClient(webViewClient);
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.DomStorageEnabled = true;
            // NeverAllow stops a secure page from loading insecure subresources, so the whole
            // login flow must be served over HTTPS.
            webView.Settings.MixedContentMode = MixedContentHandling.NeverAllow;
            webView.SetScrollContainer(false);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // OnStart runs on every start of the fragment, so the URL is requested and loaded
            // again each time. Without a view model, nothing is requested.
            if (ViewModel != null)
            {
                // OnlyOnRanToCompletion skips the continuation when the task faults or is
                // cancelled, so t.Result never throws here and no page is loaded in that case. The
                // continuation may run off the UI thread, which is why UpdateLoginUrl posts its
                // work.
                ViewModel.GetLoginUrl().ContinueWith(t =>
                {
                    UpdateLoginUrl(t.Result);
                },
                TaskContinuationOptions.OnlyOnRanToCompletion);
            }
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, System.Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(IOAuthLoginViewModel.LoginTitle), UpdatePageTitle);
        }

        private void UpdatePageTitle()
        {
            if (pageTitle != null)
                pageTitle.Text = this.ViewModel.LoginTitle;
        }

        private void UpdateLoginUrl(string loginUrl)
        {
            var runnable = new Java.Lang.Runnable(() =>
            {
                // The null check runs when the posted runnable executes, not when it is queued.
                if (webView != null)
                    webView.LoadUrl(loginUrl);
            });
            // The main executor runs the runnable on the UI thread, which is the thread the
            // WebView must be used from.
            ContextCompat.GetMainExecutor(Context).Execute(runnable);
        }

        private void OnPageLoadStarted()
        {
            if (progressIndicator != null)
                progressIndicator.Visibility = ViewStates.Visible;
        }

        private void OnPageLoadFinished()
        {
            if (progressIndicator != null)
                progressIndicator.Visibility = ViewStates.Invisible;
        }

        private bool ShouldOverrideUrlLoading(System.Uri uri)
        {
            // With no view model this returns false, so the navigation is left to the web view.
            return ViewModel?.Finish(uri) ?? false;
        }
    }
}
