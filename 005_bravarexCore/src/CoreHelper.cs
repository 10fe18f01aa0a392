/*
 * Reads and rewrites the "size" query parameter of image URLs. Both methods parse the URL with Uri
 * and parse the query with Lri.ParseQuery after dropping its leading "?". Any exception is logged
 * through the log resolved from the IoC container instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using MvvmCross;
using CyreTro.Os.App;

namespace bravarex.Core
{
    public class CoreHelper
    {
        /// <summary>
        /// Returns null when the URL has no query, has no size key, or cannot be parsed, for
        /// example when it is a relative URL.
        /// </summary>
        public static String GetSize(String aUrl)
        {
            try
            {
                Uri u = new Uri(aUrl);

                if (u.Query.Length > 0)
                {
                    IDictionary<String, String> query = Lri.ParseQuery(u.Query.Substring(1));
                    if (query.ContainsKey("size"))
                    {
                        return query["size"];
                    }
                }
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<meldaTo.ILog>().Write("CoreHelper.GetSize Error - " + e.Message + " " + aUrl);
                return null;
            }

            return null;
        }

         public static String AppendSize(String aUrl, uint? aSize, bool aForceSize)
        {
            if (!aSize.HasValue)
            {
                return aUrl;
            }
            string lri = aUrl;
            try
            {
                Uri u = new Uri(aUrl);

                if (u.Query.Length > 0)
                {
                    IDictionary<String, String> query = Lri.ParseQuery(u.Query.Substring(1));
                    var modified = false;
                    if (query.ContainsKey("size") || aForceSize)
                    {
                        query["size"] = aSize.ToString();
                        modified = true;
                    }
                    if (modified)
                    {
                        List<String> pairs = new List<String>();
                        foreach (KeyValuePair<String, String> pair in query)
                        {
                            // Values are escaped again, but keys are written exactly as parsed.
                            pairs.Add(pair.Key + "=" + Uri.EscapeDataString(pair.Value));
                        }
                        String newQuery = "?" + String.Join("&", pairs);
                        // Swaps the query text inside the original string; if anything throws, lri
                        // still holds aUrl.
                        lri = aUrl.Replace(u.Query, newQuery);
                    }
                }
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<meldaTo.ILog>().Write("CoreHelper.AppendSize Error - " + e.Message + " " + aUrl);
            }
            return lri;
        }
    }
}
