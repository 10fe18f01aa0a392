/*
 * Clears a WebView's cache including disk files, its form data and its back history, and by
 * default every cookie in the app-wide CookieManager.
 */
using Android.Webkit;

namespace bravarex.Extensions
{
    internal static class WebViewExtensions
    {
        public static void ClearCookies(this WebView webView, bool clearCookieManager = true)
        {
            webView.ClearCache(true);
            webView.ClearFormData();
            webView.ClearHistory();

            if (clearCookieManager)
            {
                CookieManager.Instance.RemoveAllCookie();
            }
        }
    }
}
