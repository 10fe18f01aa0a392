/*
 * Album record used as the item type of album snapshots, covering identity, release, rights,
 * technical and purchase fields. Most members are settable, but PurchasedAt is read-only. The
 * three release dates are nullable DateTimeOffset values, while the other timestamps are plain
 * numbers.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IAlbum
	{
		uint MaximumBitDepth { get; set; }
		string Copyright { get; set; }
		string ProductUrl { get; set; }
		uint MediaCount { get; set; }
		double ProductSalesFactorsWeekly { get; set; }
		/// <summary>
		/// A single contributor; the full credit list with roles is in Artists.
		/// </summary>
		IAlbumContributor Artist { get; set; }
		List<string> GenresList { get; set; }
		long CreatedAt { get; set; }
		string Description { get; set; }
		long ReleasedAt { get; set; }
		double ProductSalesFactorsMonthly { get; set; }
		List<object> ReleaseTags { get; set; }
		string Title { get; set; }
		long Duration { get; set; }
		bool ParentalWarning { get; set; }
		List<IArtistsListElement> Artists { get; set; }
		long Popularity { get; set; }
		IGenre Genre { get; set; }
		string Catchline { get; set; }
		string Id { get; set; }
		string Slug { get; set; }
		IAlbumImageSet Image { get; set; }
		/// <summary>
		/// A string-keyed dictionary, unlike IContent, which exposes article IDs through
		/// IArticleIds.
		/// </summary>
		Dictionary<string, long> ArticleIds { get; set; }
		IAlbumContributor Composer { get; set; }
		string Upc { get; set; }
		string ReleaseType { get; set; }
		IRecordLabel RecordLabel { get; set; }
		double ProductSalesFactorsYearly { get; set; }
		string QobuzId { get; set; }
		/// <summary>
		/// Typed object, so callers must inspect its runtime type before use.
		/// </summary>
		object Version { get; set; }
		List<IGoody> Goodies { get; set; }
		string Url { get; set; }
		string MaximumTechnicalSpecifications { get; set; }
		string RelativeUrl { get; set; }
		string ProductType { get; set; }
		List<IAward> Awards { get; set; }
		string Subtitle { get; set; }
		uint NumberOfTracks { get; set; }
		long MaximumChannelCount { get; set; }
		double MaximumSamplingRate { get; set; }
		List<IArticleOverview> Articles { get; set; }
		DateTimeOffset? ReleaseDateOriginal { get; set; }
		DateTimeOffset? ReleaseDateDownload { get; set; }
		DateTimeOffset? ReleaseDateStream { get; set; }
		ulong? FavouritedAt { get; set; }
		bool Purchasable { get; set; }
		ulong? PurchasedAt { get; }
		bool Streamable { get; set; }
		bool Previewable { get; set; }
		bool Sampleable { get; set; }
		bool Downloadable { get; set; }
		bool Displayable { get; set; }
		long PurchasableAt { get; set; }
		long StreamableAt { get; set; }
		bool HiRes { get; set; }
		bool HiResPurchased { get; set; }
		bool HiresStreamable { get; set; }
		/// <summary>
		/// Nested track list in the ITracks shape, separate from the NumberOfTracks count.
		/// </summary>
		ITracks Tracks { get; set; }
	}
}
