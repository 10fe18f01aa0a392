/*
 * Artist biography as a short summary and full content text.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IBiography
	{
		string Summary { get; set; }
		string Content { get; set; }
	}
}
