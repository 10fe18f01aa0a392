/*
 * Persisted browse settings over BrowseState fallbacks.
 */
using bravarex.Core.Navigation.Store;
using bravarex.Core.Settings.Application;
using System.Collections.Generic;

namespace bravarex.Core.Browse.Store
{
    public interface IBrowseSettings : IFallbackSettings<BrowseState>
    {
        /// <summary>
        /// Configured and hidden endpoints are lists of ids, and the cache maps each endpoint id
        /// string to its stored MediaEndpointState.
        /// </summary>
        List<string> ConfiguredEndpoints { get; set; }

        List<string> HiddenEndpoints { get; set; }

        Dictionary<string, MediaEndpointState> EndpointCache { get; set; }

        /// <summary>
        /// Typed as IEnumerable, unlike the mutable List properties above.
        /// </summary>
        IEnumerable<string> BlacklistedEndpoints { get; set; }

        ComponentNavigationState NavigationState { get; set; }
    }
}
