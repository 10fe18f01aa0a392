/*
 * Contributor on an album, used for its Artist and Composer. Picture is typed object, and
 * SimilarArtistIds has no setter.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IAlbumContributor
	{
		string Id { get; set; }
		string Name { get; set; }
		string Slug { get; set; }
		long AlbumsCount { get; set; }
		object Picture { get; set; }
		uint AlbumsAsPrimaryArtistCount { get; set; }
		List<uint> SimilarArtistIds { get; }
	}
}
