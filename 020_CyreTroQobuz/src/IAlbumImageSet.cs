/*
 * Album image strings for small, large and back views, extending IImageSet.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IAlbumImageSet : IImageSet
	{
		string Small { get; set; }
		string Large { get; set; }
		string Back { get; set; }
	}
}
