/*
 * Data model for a downloaded news feed: a feed has a version and campaigns, each campaign holds
 * adverts with per-locale messages and target tags. Advert.Matches compares targets ignoring case
 * and surrounding spaces, and Campaign picks an advert message for the current culture, then the
 * campaign's default locale, then any message. The comparer treats two feeds as equal when their
 * versions match and they contain the same set of campaign ids. The endpoint interface fetches a
 * feed for a given locale and version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace cyneLix
{
    public class Advert
    {
        public string Name { get; set; }
        public Dictionary<string, string> LocalisedMessage { get; set; }
        public string Uri { get; set; }
        public List<string> Targets { get; set; }

        /// <summary>
        /// True when at least one advert target equals one of aTargets after trimming and invariant
        /// lower-casing, e.g. " ProductFamily.X" matches "productfamily.x"; either list null, or
        /// either list empty, gives false.
        /// </summary>
        public bool Matches(IEnumerable<string> aTargets)
        {
            if (Targets == null || aTargets == null)
            {
                return false;
            }
            return Targets.Select(t => t.ToLowerInvariant().Trim())
                .Intersect(aTargets.Select(t => t.ToLowerInvariant().Trim()))
                .Any();
        }
    }

    public class NewsFeed
    {
        public uint Version { get; set; }
        public IEnumerable<Campaign> Campaigns { get; set; }
    }

    public class Campaign
    {
        public uint Version { get; set; }
        public uint CampaignId { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public DateTime Date { get; set; }
        public string DefaultLocale { get; set; }
        public Advert[] Adverts { get; set; }

        public string GetLocalisedMessage(Advert aAdvert)
        {
            // The culture name is looked up as one whole key, so "en-GB" does not fall back to
            // "en" at this step; the default locale is the only fallback before the last resort.
            string locale = CultureInfo.CurrentCulture.Name;
            if (aAdvert.LocalisedMessage.ContainsKey(locale))
            {
                return aAdvert.LocalisedMessage[locale];
            }
            if (DefaultLocale != null && aAdvert.LocalisedMessage.ContainsKey(DefaultLocale))
            {
                return aAdvert.LocalisedMessage[DefaultLocale];
            }
            // Last resort is the first value in the dictionary's enumeration order, or null when
            // the advert has no messages.
            return aAdvert.LocalisedMessage.Values.FirstOrDefault();
        }
    }

    internal class NewsFeedComparitor : IEqualityComparer<NewsFeed>
    {
        public bool Equals(NewsFeed x, NewsFeed y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if ((x != null && y == null) || (x == null && y != null))
            {
                return false;
            }
            // Different versions, or a null Campaigns on either side, make the feeds unequal; the
            // hash sets ignore order and repeated ids, and an empty symmetric difference means
            // both feeds hold the same ids.
            if (x.Version == y.Version && x.Campaigns != null && y.Campaigns != null)
            {
                var xIds = new HashSet<uint>(x.Campaigns.Select(c => c.CampaignId));
                var yIds = new HashSet<uint>(y.Campaigns.Select(c => c.CampaignId));
                xIds.SymmetricExceptWith(yIds);
                return xIds.Count == 0;
            }
            return false;
        }

        public int GetHashCode(NewsFeed obj)
        {
            // A constant hash keeps feeds that Equals calls equal in the same bucket, whatever
            // their campaigns, so hashed lookups compare every item with Equals.
            return 0;
        }
    }

    public interface INewsfeedEndpoint : IDisposable
    {
        Task<NewsFeed> DownloadJson(string locale, uint version, CancellationToken cancellationToken);
    }
}
