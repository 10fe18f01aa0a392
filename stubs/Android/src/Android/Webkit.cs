// Stand-in of Android.Webkit: a web view that loads the page it is given over the app's HTTP handler (AndroidClientHandler)
// and shows of it its paragraphs and its form (a text for each paragraph, a field for each input and a button that posts them to the page);
// each navigation after the first, redirects included, goes to its client's ShouldOverrideUrlLoading, and the client's page
// callbacks run on the main-thread queue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Webkit
{
    public enum MixedContentHandling
    {
        AlwaysAllow = 0,
        NeverAllow = 1
    }

    public class WebSettings : Java.Lang.Object
    {
        /// <summary>
        /// Stored but never read: this stub runs no scripts at all, whereas Android's WebView runs
        /// a page's JavaScript when this is true.
        /// </summary>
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
        public void LoadUrl(string url) => Load(url, null);

        private void Load(string url, HttpContent aForm)
        {
            var client = iClient ?? new WebViewClient();
            var load = ++iLoads;
            Url = url;
            MainThread.Post(() => { if (load == iLoads) client.OnPageStarted(this, url, null); });
            Task.Run(async () =>
            {
                var uri = new Uri(url);
                string page = null;
                try
                {
                    while (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    {
                        using var response = await (aForm == null ? sHttp.GetAsync(uri) : sHttp.PostAsync(uri, aForm));
                        aForm = null;
                        var status = (int)response.StatusCode;
                        if (status < 300 || status >= 400 || response.Headers.Location == null)
                        {
                            page = await response.Content.ReadAsStringAsync();
                            break;
                        }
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
                    Show(page);
                    client.OnPageFinished(this, Url);
                });
            });
        }

        private void Show(string aPage)
        {
            RemoveAllViews();
            var fields = new List<(string Name, TextView Field)>();
            foreach (Match element in Regex.Matches(aPage ?? string.Empty, "<p>(.*?)</p>|<input([^>]*?)/?>|<button[^>]*>(.*?)</button>", RegexOptions.Singleline))
            {
                if (element.Groups[1].Success)
                {
                    AddView(new TextView(Context) { Text = WebUtility.HtmlDecode(element.Groups[1].Value) });
                }
                else if (element.Groups[2].Success)
                {
                    string Attribute(string aName) => WebUtility.HtmlDecode(Regex.Match(element.Groups[2].Value, aName + "=\"([^\"]*)\"").Groups[1].Value);
                    var field = new EditText(Context) { Text = Attribute("value"), Hint = Attribute("name") };
                    fields.Add((Attribute("name"), field));
                    AddView(field);
                }
                else
                {
                    var button = new Button(Context) { Text = WebUtility.HtmlDecode(element.Groups[3].Value) };
                    button.Click += (o, e) => Load(Url, new FormUrlEncodedContent(fields.Select(f => KeyValuePair.Create(f.Name, f.Field.Text))));
                    AddView(button);
                }
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike Android's WebView, which clears its resource cache
        /// (and its disk files when asked).
        /// </summary>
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
        /// <summary>
        /// Does nothing in this stub: cookies kept by the shared HTTP handler stay, whereas
        /// Android's CookieManager removes all cookies.
        /// </summary>
        public void RemoveAllCookie() { }
    }
}
