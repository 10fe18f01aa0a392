/*
 * Editorial article with text fields, classification, author and source, and image strings. It
 * also holds a numeric published time and ID, and podcast files through IPodcasts; every member is
 * settable.
 */
using System;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IArticle
	{
		string Abstract { get; set; }
		string Status { get; set; }
		string Image { get; set; }
		string Type { get; set; }
		string Url { get; set; }
		long PublishedAt { get; set; }
		long RootCategory { get; set; }
		string Content { get; set; }
		long Id { get; set; }
		IPodcasts Podcasts { get; set; }
		string Author { get; set; }
		string Title { get; set; }
		string Category { get; set; }
		string Thumbnail { get; set; }
		string Source { get; set; }
		string SourceImage { get; set; }
	}
}
