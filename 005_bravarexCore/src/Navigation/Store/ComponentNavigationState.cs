/*
 * Holds one component's navigation snapshot: its route string and the actions cached by route
 * segment, which the router reads to choose action-based or route-based showing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace bravarex.Core.Navigation.Store
{
    public class ComponentNavigationState
    {
        public ComponentNavigationState(string currentRoute, IReadOnlyDictionary<string, NavigationAction> actionCache)
        {
            CurrentRoute = currentRoute;
            ActionCache = actionCache;
        }

        /// <summary>
        /// With IgnoreAndPopulate, a missing JSON member is filled with the declared default, and a
        /// value equal to the default is left out when serializing.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue("")]
        public string CurrentRoute { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(null)]
        public IReadOnlyDictionary<string, NavigationAction> ActionCache { get; private set; }

        public static ComponentNavigationState Empty => new ComponentNavigationState(string.Empty, new Dictionary<string, NavigationAction>());
    }
}
