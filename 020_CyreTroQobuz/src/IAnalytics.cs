/*
 * Holds one search external ID, carried by IMostPopular.Analytics.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IAnalytics
	{
		string SearchExternalId { get; set; }
	}
}
