/*
 * WebViewClient that forwards page start and finish events to callbacks and delegates each
 * URL-override decision to a callback that takes a System.Uri. Both ShouldOverrideUrlLoading
 * overloads are kept: the request-based one acts from API level N upward and the string-based one
 * below it. Outside its own range each returns false, letting the WebView load the page itself.
 */
using Android.Webkit;
using Android.Graphics;
using System;

namespace bravarex.Common
{
#pragma warning disable CS0672 // Member overrides obsolete member
    class PeldevioWebViewClient : WebViewClient
    {
        readonly Action actionOnPageStarted;
        readonly Action actionOnPageFinished;
        readonly Func<Uri, bool> actionShouldOverrideUrlLoading;

        public PeldevioWebViewClient(Action actionOnPageStarted, Action actionOnPageFinished, Func<Uri, bool> actionShouldOverrideUrlLoading)
        {
            this.actionOnPageStarted = actionOnPageStarted;
            this.actionOnPageFinished = actionOnPageFinished;
            this.actionShouldOverrideUrlLoading = actionShouldOverrideUrlLoading;
        }

        public override void OnPageStarted(WebView? view, string? url, Bitmap? favicon)
        {
            base.OnPageStarted(view, url, favicon);

            actionOnPageStarted.Invoke();
        }

        public override void OnPageFinished(WebView? view, string? url)
        {
            base.OnPageFinished(view, url);

            actionOnPageFinished.Invoke();
        }

        public override bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request)
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
            {
                // A missing request or URL falls through to false, so the WebView loads normally.
                if (request is not null)
                {

                    if (request.Url is not null)
                    {
                        // The Android URI is converted through its string form. A string that
                        // System.Uri cannot parse throws here.
                        Uri uri = new Uri(request.Url.ToString()!);
                        return actionShouldOverrideUrlLoading(uri);
                    }
                }
            }
            return false;
        }

        public override bool ShouldOverrideUrlLoading(WebView? view, string url)
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.N)
            {
                // A url that System.Uri cannot parse throws here.
                Uri uri = new Uri(url);

                return actionShouldOverrideUrlLoading(uri);
            }
            return false;
        }

    }

}
#pragma warning restore CS0672
