/*
 * Common base of the album and artist image sets, exposing their image strings as one enumeration.
 */
using System.Collections.Generic;

namespace CyreTro.Qobuz
{
	public interface IImageSet
	{
		IEnumerable<string> Images { get; }
	}
}
