/*
 * Describes one media endpoint as an immutable record kept in BrowseState.MediaEndpointCache under
 * its id.
 */
namespace bravarex.Core.Browse.Store
{
    public class MediaEndpointState
    {
        /// <summary>
        /// In this signature supportsList comes before supportsSearch and supportsTabs, while the
        /// assignments run in another order, so positional callers must follow the parameter list.
        /// </summary>
        public MediaEndpointState(string mediaEndpointId,string name, EMediaEndpointType type, EMediaEndpointSubType subType, EMediaEndpointDiscoveryState discoveryState, string artwork, bool supportsList, bool supportsSearch, bool supportsTabs)
        {
            MediaEndpointId = mediaEndpointId;
            Name = name;
            Type = type;
            SubType = subType;
            DiscoveryState = discoveryState;
            Artwork = artwork;
            SupportsSearch = supportsSearch;
            SupportsList = supportsList;
            SupportsTabs = supportsTabs;
        }

        /// <summary>
        /// Setters are private, so every value is fixed by the constructor.
        /// </summary>
        public string MediaEndpointId { get; private set; }
        public string Name { get; private set; }
        public EMediaEndpointType Type { get; private set; }
        public EMediaEndpointSubType SubType { get; private set; }
        public EMediaEndpointDiscoveryState DiscoveryState { get; private set; }
        public string Artwork { get; private set; }
        public bool SupportsSearch { get; private set; }
        public bool SupportsList { get; private set; }
        public bool SupportsTabs { get; private set; }
    }
}
