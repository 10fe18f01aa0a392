/*
 * One page of popular items, with limit, offset and total for paging, analytics data and the item
 * list.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IMostPopular
	{
		long Limit { get; set; }
		long Offset { get; set; }
		IAnalytics Analytics { get; set; }
		long Total { get; set; }
		List<IItem> Items { get; set; }
	}
}
