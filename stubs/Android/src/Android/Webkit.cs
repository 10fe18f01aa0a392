// Stand-in of Android.Webkit: a web view that loads the page it is given over the app's HTTP handler (AndroidClientHandler)
// and shows nothing of it; each navigation after the first, redirects included, goes to its client's ShouldOverrideUrlLoading,
// and the client's page callbacks run on the main-thread queue.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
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
        // One network and cookie store for all web views, as the app's WebView has.
        private static readonly HttpClient sHttp = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler { AllowAutoRedirect = false });
        private WebViewClient iClient;
        private int iLoads;

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => iClient = client;

        // A later load stops this one; a redirect the client takes, or a page that fails to load, finishes the load where it stands.
        public void LoadUrl(string url)
        {
            var client = iClient ?? new WebViewClient();
            var load = ++iLoads;
            Url = url;
            MainThread.Post(() => { if (load == iLoads) client.OnPageStarted(this, url, null); });
            Task.Run(async () =>
            {
                var uri = new Uri(url);
                try
                {
                    while (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    {
                        using var response = await sHttp.GetAsync(uri);
                        var status = (int)response.StatusCode;
                        if (status < 300 || status >= 400 || response.Headers.Location == null) break;
                        var next = new Uri(uri, response.Headers.Location);
                        var taken = new TaskCompletionSource<bool>();
                        MainThread.Post(() => taken.SetResult(load != iLoads || client.ShouldOverrideUrlLoading(this, new Request(next.ToString()))));
                        if (await taken.Task) break;
                        uri = next;
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException) { }
                MainThread.Post(() =>
                {
                    if (load != iLoads) return;
                    Url = uri.ToString();
                    client.OnPageFinished(this, Url);
                });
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
