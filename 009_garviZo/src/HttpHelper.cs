/*
 * Builds the request headers used by the registration HTTP calls. The User-Agent is a
 * product/version token plus an optional parenthesised comment. The JSON service post gets a
 * versioned pair of Accept types and a versioned content type. The form post gets an HTML Accept
 * and form-encoded content. Each Append method adds to the client's default headers, so calling
 * one twice on the same client adds its values twice.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace garviZo
{
    internal static class HttpHelper
    {
        internal static readonly string kServiceContentType = "application/vnd.peldevio.api.product-registration-query+json";
        internal static readonly string kServiceAcceptV1 = "application/vnd.peldevio.product-registration-result+json";
        internal static readonly string kServiceAccept = "application/vnd.peldevio.api.product-registration-result+json";
        internal static readonly string kFormContentType = "application/x-www-form-urlencoded";
        internal static readonly string kFormAccept = "text/html";

        /// <summary>
        /// A blank product or a blank version skips the first token, so the User-Agent may hold
        /// only the comment, or nothing at all.
        /// </summary>
        internal static void AppendUserAgentHeaders(HttpClient aClient, string aProduct, string aVersion, string aComment)
        {
            if (!string.IsNullOrWhiteSpace(aProduct) && !string.IsNullOrWhiteSpace(aVersion))
            {
                // e.g. Product-App/1.2.3.4
                ProductInfoHeaderValue platformHeader = new ProductInfoHeaderValue(aProduct, aVersion);
                aClient.DefaultRequestHeaders.UserAgent.Add(platformHeader);
            }
            if (!string.IsNullOrWhiteSpace(aComment))
            {
                // e.g. (Linux_4.1.15)
                ProductInfoHeaderValue commentHeader = new ProductInfoHeaderValue("("+ aComment +")");
                aClient.DefaultRequestHeaders.UserAgent.Add(commentHeader);
            }
        }

        internal static void AppendServiceHeaders(HttpClient aClient, ByteArrayContent aContent)
        {
            // Two Accept entries are sent: the result type with a version=1 parameter, and the
            // plain result type without one. The body's content type also carries version=1.
            MediaTypeWithQualityHeaderValue acceptXmlVersioned = new MediaTypeWithQualityHeaderValue(HttpHelper.kServiceAcceptV1);
            acceptXmlVersioned.Parameters.Add(new NameValueHeaderValue("version", "1"));
            aClient.DefaultRequestHeaders.Accept.Add(acceptXmlVersioned);
            aClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(HttpHelper.kServiceAccept));
            MediaTypeHeaderValue contentTypeXml = new MediaTypeHeaderValue(HttpHelper.kServiceContentType);
            contentTypeXml.Parameters.Add(new NameValueHeaderValue("version", "1"));
            aContent.Headers.ContentType = contentTypeXml;
        }

        internal static void AppendFormHeaders(HttpClient aClient, ByteArrayContent aContent)
        {
            aClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(HttpHelper.kFormAccept));
            aContent.Headers.ContentType = new MediaTypeHeaderValue(HttpHelper.kFormContentType);
        }
    }
}
