/*
 * Album-level artist with name, identifiers, album count and two image strings; IContent.Artist
 * uses this type.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IAlbumArtist
	{
		string Image { get; set; }
		string Name { get; set; }
		string Id { get; set; }
		long AlbumsCount { get; set; }
		string Slug { get; set; }
		string Picture { get; set; }
	}
}
