/*
 * Sign-in dialog content that hosts a login page in a WebView, with a progress bar and an error
 * state that has a retry button. OnCreateView caches the views, then configures the WebView with
 * JavaScript and a PeldevioWebViewClient that calls back into OnPageStarted, OnPageFinished and
 * ShouldOverrideUrlLoading. A LoginUrl change loads the page, HasError switches between the web
 * view and the error label plus retry button, and a non-empty MessageHeader greys the background.
 * DialogTitle and OnClose give the hosting dialog its title and a callback that runs the view
 * model's close command.
 */
using System;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MvvmCross.Commands;
using bravarex.Common;
using bravarex.Core.Account.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Settings.Account
{
    [DialogView(Label = "Sign In to my Peldevio", Icon = Resource.Drawable.loginUser, Order = 50)]
    class AuthView : BaseFragment<IAuthViewModel>, View.IOnClickListener, IDialogDisplayedContent
    {
        private WebView webView;
        private ProgressBar loadingBar;
        private Button retryButton;
        private TextView errorMessageLabel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_auth, container, false);

            this.webView = view.FindViewById<WebView>(Resource.Id.loginWebView);
            this.loadingBar = view.FindViewById<ProgressBar>(Resource.Id.auth_progressbar);
            this.retryButton = view.FindViewById<Button>(Resource.Id.auth_retry);
            this.errorMessageLabel = view.FindViewById<TextView>(Resource.Id.auth_error);

            // Runs before the view is returned, so the client is installed before any LoginUrl
            // change can load a page.
            this.SetupWebView(this.webView);

            this.retryButton.SetOnClickListener(this);

            return view;
        }

        protected override void 
            RegisterPropertyChangeHandlers(System.Collections.Generic.IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(
                nameof(this.ViewModel.LoginUrl), 
                this.UpdateWebViewWithUrl);
            
            propertyChangeHandlers.Add(
                nameof(this.ViewModel.HasError), 
                this.UpdateViewWithError);
            
            propertyChangeHandlers.Add(
                nameof(this.ViewModel.MessageHeader), 
                this.UpdateIsOnboarding);
        }

        private void UpdateWebViewWithUrl()
        {
            if (this.webView != null)
            {
                this.webView.LoadUrl(this.ViewModel.LoginUrl);                
            }
        }
        
        private void UpdateIsOnboarding()
        {
            // An empty or null header leaves the background as it is. Nothing here sets it back.
            if (!string.IsNullOrEmpty(this.ViewModel.MessageHeader))
            {
                this.View.SetBackgroundResource(Resource.Color.light_grey);
            }
        }

        private void UpdateViewWithError()
        {
           // One flag drives three views so they stay consistent. When it is true, the web view is
           // Gone and the label and retry button are Visible. When it is false, it is the reverse
           // and the label text is cleared.
           var showErrorView = this.ViewModel.HasError;

           if (this.webView != null)
           {
               this.webView.Visibility = showErrorView ? ViewStates.Gone : ViewStates.Visible;
           }

           if (this.errorMessageLabel != null)
           {
               this.errorMessageLabel.Visibility = showErrorView ? ViewStates.Visible : ViewStates.Gone;
               this.errorMessageLabel.Text = showErrorView ? "A problem occured during login..." : string.Empty;
           }

           if (this.retryButton != null)
           {
               this.retryButton.Visibility = showErrorView ? ViewStates.Visible : ViewStates.Gone;
           }
        }
        
        private void SetupWebView(WebView webView)
        {
            webView.ClearCookies(true);

            // JavaScript is enabled before the client is set and before any URL is loaded.
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebViewClient(
                new PeldevioWebViewClient(this.OnPageStarted, this.OnPageFinished,
                    this.ShouldOverrideUrlLoading));
            webView.SetScrollContainer(true);
        }

        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.auth_retry)
            {
                // Only the retry button is registered with this listener, but the id is still
                // checked.
                this.ViewModel.CommandRetry.ExecuteIfAble();
            }
        }

        /// <summary>
        /// When the web page navigates to the specified URL, this will get fired.
        /// </summary>
        public void OnPageStarted()
        {
            // No null check is needed because loadingBar is assigned in OnCreateView before
            // SetupWebView installs the client that calls this.
            this.loadingBar.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// When the webpage finishes loading the specified URL, this will get fired
        /// </summary>
        public void OnPageFinished()
        {
            this.loadingBar.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Define how to handle intercepted URLs before loading from a URL is requested.
        ///  It is highly recommended to implement the logic for this method based on the
        ///  `Uri.Scheme` + `Uri.Host` components of a given URL.
        /// </summary>
        /// <param name="requestUri">The URL object of the upcoming page to display.</param>
        public bool ShouldOverrideUrlLoading(System.Uri requestUri)
        {
            // Every intercepted URL is passed to the redirect command. If the view model or
            // command is null, nothing happens.
            this.ViewModel?.CommandRedirected?.ExecuteIfAble(requestUri);
            // Returns false for every URL, so this method never reports a navigation as handled.
            return false;
        }

        public string DialogTitle => this.ViewModel?.PageTitle;
        /// <summary>
        /// Each read yields a new lambda. The view model is looked up when the lambda runs, not
        /// when the property is read.
        /// </summary>
        public Action OnClose => () => this.ViewModel?.CommandCloseActions?.ExecuteIfAble();
    }
}
