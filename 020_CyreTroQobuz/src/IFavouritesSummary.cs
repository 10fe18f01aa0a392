/*
 * Read-only ID strings of favourite albums, artists and tracks, each as an enumeration.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IFavouritesSummary
	{
		IEnumerable<string> Albums { get; }
		IEnumerable<string> Artists { get; }
		IEnumerable<string> Tracks { get; }
	}
}
