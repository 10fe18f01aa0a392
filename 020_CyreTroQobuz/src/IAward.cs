/*
 * Award listed on an album: its slug, name, numeric time and ID, and the publication that granted
 * it.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IAward
	{
		string Slug { get; set; }
		string AwardSlug { get; set; }
		string Name { get; set; }
		long AwardedAt { get; set; }
		long AwardId { get; set; }
		long PublicationId { get; set; }
		string PublicationName { get; set; }
		string PublicationSlug { get; set; }

	}
}
