// Stand-in of Android.Webkit: a web view that loads no page; LoadUrl runs its client's page callbacks on the main-thread queue.
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public enum MixedContentHandling
    {
        AlwaysAllow = 0,
        NeverAllow = 1
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public MixedContentHandling MixedContentMode { get; set; }
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class WebView : ViewGroup
    {
        private WebViewClient iClient;

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => iClient = client;

        public void LoadUrl(string url)
        {
            var client = iClient ?? new WebViewClient();
            if (client.ShouldOverrideUrlLoading(this, new Request(url))) return;
            Url = url;
            Android.OS.MainThread.Post(() =>
            {
                client.OnPageStarted(this, url, null);
                client.OnPageFinished(this, url);
            });
        }

        public void ClearCache(bool includeDiskFiles) { }
        public void ClearFormData() { }
        public void ClearHistory() { }

        private sealed class Request : Java.Lang.Object, IWebResourceRequest
        {
            public Request(string aUrl) { Url = Android.Net.Uri.Parse(aUrl); }
            public Android.Net.Uri Url { get; }
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();
        public void RemoveAllCookie() { }
    }
}
