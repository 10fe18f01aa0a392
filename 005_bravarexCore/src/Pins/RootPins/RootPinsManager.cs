/*
 * Decides which endpoint subtypes support root pins and hands out their helpers. Library, Itunes
 * and Qobuz pass the check, and any other subtype throws. A nested factory caches one helper per
 * subtype in a static list, so repeated calls return the same instance.
 */
using bravarex.Core.Browse;

namespace bravarex.Core.Pins.RootPins
{
    public static class RootPinsManager
    {
        /// <summary>
        /// Rebuilt on each access. It lists the same three subtypes as CreateRootPinsHelper's set
        /// and switch, which must stay in step.
        /// </summary>
        private static IEnumerable<EMediaEndpointSubType> SupportingEndpointSubtypes => new HashSet<EMediaEndpointSubType>
        {
            EMediaEndpointSubType.Library,
            EMediaEndpointSubType.Itunes,
            EMediaEndpointSubType.Qobuz
        };

        public static bool EndpointSupportsRootPins(EMediaEndpointSubType endpointType)
        {
            return SupportingEndpointSubtypes.Contains(endpointType);
        }

        public static IRootPinsHelper GetRootPinsHelper(EMediaEndpointSubType endpointType)
        {
            // Checking here means the factory only ever sees supported subtypes.
            if (!EndpointSupportsRootPins(endpointType))
            {
                throw new InvalidOperationException($"Endpoint type {endpointType} does not support root pins");
            }
            
            return RootPinsHelperFactory.GetRootPinsHelper(endpointType);
        }

        /// <summary>
        /// Helpers are created lazily and then reused, so the endpoint udn and id stored on the
        /// Selbelia helpers are shared by every caller of the same subtype.
        /// </summary>
        private static class RootPinsHelperFactory
        {
            /// <summary>
            /// Holds at most one helper per subtype, because a helper is added only when Find
            /// returns none.
            /// </summary>
            private static List<IRootPinsHelper> rootPinsHelpers = new();

            public static IRootPinsHelper GetRootPinsHelper(EMediaEndpointSubType endpointSubType)
            {
                // Linear search by MepSubtype. For example, the first Qobuz request creates a
                // QobuzRootPinHelper and stores it, and every later Qobuz request returns that
                // same object.
                var rootPinsHelper = rootPinsHelpers.Find(x => x.MepSubtype == endpointSubType);
                
                if (rootPinsHelper == null)
                {
                    var newRootPinsHelper = CreateRootPinsHelper(endpointSubType);
                    rootPinsHelpers.Add(newRootPinsHelper);
                    return newRootPinsHelper;
                }

                return rootPinsHelper;
            }
            
            private static IRootPinsHelper? CreateRootPinsHelper(EMediaEndpointSubType endpointSubType)
            {
                var supportedEndpointSubtypes = new HashSet<EMediaEndpointSubType>
                {
                    EMediaEndpointSubType.Library,
                    EMediaEndpointSubType.Itunes,
                    EMediaEndpointSubType.Qobuz
                };

                // Returns null for unsupported subtypes. Through GetRootPinsHelper this branch is
                // not reached, because of the earlier check.
                if (!supportedEndpointSubtypes.Contains(endpointSubType))
                {
                    return null;
                }

                return endpointSubType switch
                {
                    EMediaEndpointSubType.Library => new KSLibraryRootPinsHelper(),
                    EMediaEndpointSubType.Itunes => new KSItunesRootPinHelper(),
                    EMediaEndpointSubType.Qobuz => new QobuzRootPinHelper(),
                    _ => null
                };
            }
        }
    }
}
