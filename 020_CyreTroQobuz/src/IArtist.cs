/*
 * Artist data with counts, image set, biography, playlists and similar-artist IDs.
 * SimilarArtistIds and TracksAppearsOn have only getters, so the lists cannot be reassigned
 * through this interface, and FavouritedAt is nullable.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IArtist
	{
		string Id { get; set; }
		uint AlbumsCount { get; set; }
		string Slug { get; set; }
		string Name { get; set; }
		IArtistImageSet Image { get; set; }
		string Picture { get; set; }
		IBiography Biography { get; set; }
		IPlaylist[] Playlists { get; set; }
		uint AlbumsAsPrimaryComposerCount { get; set; }
		uint AlbumsAsPrimaryArtistCount { get; set; }
		List<uint> SimilarArtistIds { get; }
		List<ITrack> TracksAppearsOn { get; }
		uint? FavouritedAt { get; set; }
	}
}
