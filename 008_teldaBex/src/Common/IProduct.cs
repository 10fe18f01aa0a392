/*
 * Identity shared by every product: fixed identifiers, plus watchable availability and product
 * information.
 */
using CyreTro.Os.App;

namespace teldaBex.Common
{
	public interface IProduct
	{
	    string Udn { get; }

	    string MacAddress { get; }

        string ProductId { get; }

	    IWatchable<bool> IsDeviceAvailable { get; }

	    IWatchable<IProductInformation> ProductInformation { get; }
    }
}
