/*
 * Content image strings in seven variants, including thumbnail and back; unlike the album and
 * artist sets, it does not extend IImageSet.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IContentImage
	{
		string Small { get; set; }
		string Medium { get; set; }
		string Large { get; set; }
		string Extralarge { get; set; }
		string Mega { get; set; }
		string Thumbnail { get; set; }
		string Back { get; set; }
	}
}
