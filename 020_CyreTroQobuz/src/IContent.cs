/*
 * Payload of an IItem, in a single shape that carries three kinds of fields. Artist-like fields
 * are Picture, AlbumsCount and Name; track-like ones are Isrc, TrackNumber, AudioInfo and
 * Performer; album-like ones are Upc, TracksCount, Label and MediaCount. Many counts, flags and
 * timestamps are nullable, so absent values stay null instead of becoming zero or false.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	/// <summary>
	/// Type is a plain string; nothing in this interface ties a Type value to which fields are
	/// filled.
	/// </summary>
	public interface IContent
	{
		string Type { get; set; }
		string Picture { get; set; }
		IContentImage Image { get; set; }
		string Name { get; set; }
		string Slug { get; set; }
		uint AlbumsCount { get; set; }
		string Id { get; set; }
		uint MaximumBitDepth { get; set; }
		string Copyright { get; set; }
		string Performers { get; set; }
		IAudioInfo AudioInfo { get; set; }
		ITrackContributor Performer { get; set; }
		/// <summary>
		/// An IArticleIds object here, whereas IAlbum keeps article IDs as a raw dictionary.
		/// </summary>
		IArticleIds ArticleIds { get; set; }
		IAlbum Album { get; set; }
		object Work { get; set; }
		ITrackContributor Composer { get; set; }
		string Isrc { get; set; }
		string Title { get; set; }
		string Version { get; set; }
		uint Duration { get; set; }
		bool ParentalWarning { get; set; }
		uint TrackNumber { get; set; }
		long? MaximumChannelCount { get; set; }
		long? MediaNumber { get; set; }
		double? MaximumSamplingRate { get; set; }
		uint? FavouritedAt { get; set; }
		DateTimeOffset? ReleaseDateOriginal { get; set; }
		DateTimeOffset? ReleaseDateDownload { get; set; }
		DateTimeOffset? ReleaseDateStream { get; set; }
		/// <summary>
		/// Typed object, unlike the three DateTimeOffset? release dates above it.
		/// </summary>
		object ReleaseDatePurchase { get; set; }
		bool? Purchasable { get; set; }
		bool? Streamable { get; set; }
		bool? Previewable { get; set; }
		bool? Sampleable { get; set; }
		bool? Downloadable { get; set; }
		bool? Displayable { get; set; }
		long? PurchasableAt { get; set; }
		long? StreamableAt { get; set; }
		bool? Hires { get; set; }
		bool? HiresStreamable { get; set; }
		uint MediaCount { get; set; }
		IAlbumArtist Artist { get; set; }
		List<IArtistsListElement> Artists { get; set; }
		string Upc { get; set; }
		long? ReleasedAt { get; set; }
		IRecordLabel Label { get; set; }
		string QobuzId { get; set; }
		string Url { get; set; }
		long? Popularity { get; set; }
		long? TracksCount { get; set; }
		IGenre Genre { get; set; }
	}
}
