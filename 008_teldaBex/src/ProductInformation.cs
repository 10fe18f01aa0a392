/*
 * Builds immutable snapshots of a product's identity and state from a device. FromDevice reads
 * from the product proxy when the device is in main mode, and from the device and its ProxyVolkano
 * otherwise. MergeExistingWithDevice keeps identifying fields that are already known and fills
 * only blank ones from the device, while room, name, software version and the fallback flag always
 * come from the device. Empty supplies all-blank values, so merging it with a device takes every
 * field from the device.
 */
using CyreTro.Os;
using CyreTro.Os.App;

namespace teldaBex
{
    internal class ProductInformation : IProductInformation
    {
        /// <summary>
        /// Substituted in main mode for MAC address, product id and software version when
        /// ProxyVolkano is null.
        /// </summary>
        internal const string kUnknown = "Unknown";

        /// <summary>
        /// Every string is empty and IsInFallback is false; ChooseNewIfExistingIsBlank treats each
        /// of these strings as blank.
        /// </summary>
        public static IProductInformation Empty { get; } = new ProductInformation(string.Empty, 
                                                                                  string.Empty, 
                                                                                  string.Empty, 
                                                                                  string.Empty, 
                                                                                  string.Empty, 
                                                                                  string.Empty, 
                                                                                  string.Empty,
                                                                                  string.Empty, 
                                                                                  string.Empty, 
                                                                                  false);

        /// <summary>
        /// The MAC address comes first, before udn, unlike the property order, so positional calls
        /// must follow this parameter order.
        /// </summary>
        private ProductInformation(string macAddress, 
                                   string udn, 
                                   string room, 
                                   string name, 
                                   string model, 
                                   string productId, 
                                   string productImage, 
                                   string productHiresImage, 
                                   string softwareVersion,
                                   bool isInFallback)
        {
            Udn = udn;
            Room = room;
            Name = name;
            Model = model;
            ProductId = productId;
            MacAddress = macAddress;
            ProductImage = productImage;
            ProductHiresImage = productHiresImage;
            SoftwareVersion = softwareVersion;
            IsInFallback = isInFallback;
        }

        public string Udn { get; }
        public string Room { get; }
        public string Name { get; }
        public string Model { get; }
        public string ProductId { get; }
        public string MacAddress { get; }
        public string ProductImage { get; }
        public string ProductHiresImage { get; }
        public string SoftwareVersion { get; }
        public bool IsInFallback { get; }

        public static IProductInformation FromDevice(IVolkanoDevice device)
        {
            // Any device not reporting main, including one reporting neither mode, goes to
            // CreateFromFallback, whose assertion expects IsFallback.
            if (device.IsMain)
            {
                return CreateFromMain(device);
            }

            return CreateFromFallback(device);
        }

        public static IProductInformation MergeExistingWithDevice(IProductInformation existing, IVolkanoDevice device)
        {
            // existing is dereferenced without a check, so it must be non-null; Empty can be
            // passed when nothing is known yet.
            IProductInformation fromDevice = FromDevice(device);

            // For identity fields, a non-blank existing value wins. For example, existing Model
            // "A" with device Model "B" keeps "A", while an empty existing Udn with device Udn "X"
            // gives "X".
            string chosenUdn = ChooseNewIfExistingIsBlank(existing.Udn, fromDevice.Udn);
            string chosenMacAddress = ChooseNewIfExistingIsBlank(existing.MacAddress, fromDevice.MacAddress);
            string chosenModel = ChooseNewIfExistingIsBlank(existing.Model, fromDevice.Model);
            string chosenProductId = ChooseNewIfExistingIsBlank(existing.ProductId, fromDevice.ProductId);
            string chosenProductImage = ChooseNewIfExistingIsBlank(existing.ProductImage, fromDevice.ProductImage);
            string chosenProductHiresImage = ChooseNewIfExistingIsBlank(existing.ProductHiresImage, fromDevice.ProductHiresImage);

            // These fields always take the device value, even an empty one. Merging with a
            // fallback device therefore replaces a known Name with an empty string and Room with
            // the MAC address.
            string chosenRoom = fromDevice.Room;
            string chosenName = fromDevice.Name;
            string chosenSoftwareVersion = fromDevice.SoftwareVersion;
            bool isInFallback = fromDevice.IsInFallback;

            return new ProductInformation(chosenMacAddress, 
                                          chosenUdn, 
                                          chosenRoom, 
                                          chosenName, 
                                          chosenModel, 
                                          chosenProductId, 
                                          chosenProductImage,
                                          chosenProductHiresImage, 
                                          chosenSoftwareVersion,
                                          isInFallback);
        }

        private static string ChooseNewIfExistingIsBlank(string existingValue, string newValue)
        {
            // Both null and empty count as blank; a whitespace-only value does not and is kept.
            if (!string.IsNullOrEmpty(existingValue))
            {
                return existingValue;
            }

            return newValue;
        }

        private static IProductInformation CreateFromMain(IVolkanoDevice device)
        {
            Do.Assert(device.IsMain, "Device is not main. Can't create product information.");
            
            // ProxyVolkano may be null here, so each of its values falls back to kUnknown, while
            // ProxyProduct is read without a null check.
            string macAddress = device.ProxyVolkano?.MacAddress ?? kUnknown;
            string productId = device.ProxyVolkano?.ProductId ?? kUnknown;
            string softwareVersion = device.ProxyVolkano?.SoftwareVersion ?? kUnknown;

            // Room and Name are copied from their current Value, and IsInFallback is always false
            // on this path.
            return new ProductInformation(macAddress,
                                          device.Udn,
                                          device.ProxyProduct.Room.Value,
                                          device.ProxyProduct.Name.Value,
                                          device.ProxyProduct.ModelName,
                                          productId,
                                          device.ProxyProduct.ProductImageUri,
                                          device.ProxyProduct.ProductHiresImageUri,
                                          softwareVersion,
                                          false);
        }

        private static IProductInformation CreateFromFallback(IVolkanoDevice device)
        {
            Do.Assert(device.IsFallback, "Device is not fallback. Can't create product information");

            // The MAC address fills both the first argument and Room. Name and both images are
            // empty, the model comes from the device itself rather than a product proxy, and
            // IsInFallback is true.
            return new ProductInformation(device.ProxyVolkano.MacAddress,
                                          device.Udn,
                                          device.ProxyVolkano.MacAddress,
                                          string.Empty,
                                          device.ModelName,
                                          device.ProxyVolkano.ProductId,
                                          string.Empty,
                                          string.Empty,
                                          device.ProxyVolkano.SoftwareVersion,
                                          true);
        }
    }
}
