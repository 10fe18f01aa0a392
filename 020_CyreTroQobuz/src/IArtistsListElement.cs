/*
 * One credited artist: id, name and the list of roles held.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IArtistsListElement
	{
		string Id { get; set; }
		string Name { get; set; }
		List<string> Roles { get; set; }
	}
}
