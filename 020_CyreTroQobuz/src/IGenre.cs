/*
 * Read-only genre data: id, name, slug, colour, a percent value and a Path list of long IDs.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IGenre
	{
		long Id { get; }
		double Percent { get; }
		string Color { get; }
		string Name { get; }
		string Slug { get; }
		List<long> Path { get; }
	}
}
