/*
 * Artist image strings in five sizes, from Small to Mega, extending IImageSet.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IArtistImageSet : IImageSet
	{
		string Small { get; set; }
		string Medium { get; set; }
		string Large { get; set; }
		string Extralarge { get; set; }
		string Mega { get; set; }
	}
}
