/*
 * One entry of IMostPopular.Items: a type string paired with its IContent.
 */
using System;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IItem
	{
		string Type { get; set; }
		IContent Content { get; set; }
	}
}
