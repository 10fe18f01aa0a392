/*
 * Converts links to and from Base64 of their UTF-8 bytes so a link fits in one query parameter.
 * DatumBrowseHints decodes link values this way. A null input gives an empty string in both
 * directions.
 */
using System;
using System.Text;

namespace CyreTro.TuneIn.MediaEndpoint.Utils
{
    public static class LinkExtensions
    {
        public static string Encode(this string link)
        {
            if (link != null)
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(link));
            }
            return string.Empty;
        }

        public static string Decode(this string encodedLink)
        {
            if (encodedLink != null)
            {
                // Throws FormatException for input that is not valid Base64.
                byte[] bytes = Convert.FromBase64String(encodedLink);
                return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
            return string.Empty;
        }
    }
}
