/*
 * Read-only descriptive data for a product: identifiers, room, name, model, images, software
 * version and fallback state.
 */
namespace teldaBex
{
    public interface IProductInformation
    {
		string Udn { get; }
		
		string Room { get; }

		string Name { get; }

		string Model { get; }

        string ProductId { get; }

		string MacAddress { get; }

		string ProductImage { get; }

		string ProductHiresImage { get; }

        string SoftwareVersion { get; }

        bool IsInFallback { get; }
    }
}
