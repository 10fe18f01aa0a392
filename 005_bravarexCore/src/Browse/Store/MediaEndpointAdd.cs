/*
 * Carries the details of one media endpoint as an immutable Redux action. The constructor copies
 * each argument into a get-only property, so the values can't change once the action exists.
 */
using System;
using Redux;

namespace bravarex.Core.Browse.Store
{
    internal class MediaEndpointAdd : IAction
    {
        /// <summary>
        /// No argument is checked here, so null strings, empty ids and any index, including
        /// negative ones, pass through unchanged to whatever handles the action.
        /// </summary>
        public MediaEndpointAdd(int index, string mediaEndpointId, string name, EMediaEndpointType mediaEndpointType, EMediaEndpointSubType mediaEndpointSubType, string artwork, bool supportsList, bool supportsSearch, bool supportsTabs)
        {
            Index = index;
            MediaEndpointId = mediaEndpointId;
            Name = name;
            MediaEndpointType = mediaEndpointType;
            MediaEndpointSubType = mediaEndpointSubType;
            Artwork = artwork;
            SupportsList = supportsList;
            SupportsSearch = supportsSearch;
            SupportsTabs = supportsTabs;
        }

        public int Index { get; }
        public string MediaEndpointId { get; }
        public string Name { get; }
        public EMediaEndpointType MediaEndpointType { get; }
        public EMediaEndpointSubType MediaEndpointSubType { get; }
        public string Artwork { get; }
        public bool SupportsList { get; }
        public bool SupportsSearch { get; }
        public bool SupportsTabs { get; }
    }
}
