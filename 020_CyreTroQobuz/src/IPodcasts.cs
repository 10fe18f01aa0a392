/*
 * Audio file and RSS feed lists of an article; RssFeeds has an explicit JSON name.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IPodcasts
	{
		List<string> AudioFiles { get; set; }

		[JsonProperty("rss_feeds")]
		List<string> RssFeeds { get; set; }
	}
}
