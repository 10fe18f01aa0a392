/*
 * Builds string cache keys either from a media datum, or from an endpoint id plus an optional tag
 * and search term, and checks whether a key names a tag list. Every public constructor funnels
 * into the internal four-argument one, and GetId picks the key form according to which fields are
 * set.
 */
using System;
using CyreTro.Os.App;

namespace bravarex.Core.Common
{
    
    struct CacheIdFactory : ICacheIdFactory
    {
        private readonly ITag tag;
        private readonly string searchTerm;
        private readonly string mediaEndpointId;
        private readonly IMediaDatum mediaDatum;

        public CacheIdFactory(IMediaDatum mediaDatum)
            : this(mediaDatum, null, null, null)
        {
        }
        
        public CacheIdFactory(IProxyMediaEndpoint endpoint, IMediaDatum datum)
            : this(datum, endpoint?.Id, null, null)
        {
        }
        
        public CacheIdFactory(IProxyMediaEndpoint mediaEndpoint, ITag tag)
            : this(mediaEndpoint.Id, tag)
        {
        }

        public CacheIdFactory(string mediaEndpointId, ITag tag)
            : this(null, mediaEndpointId, tag, null)
        {
        }

        public CacheIdFactory(IProxyMediaEndpoint mediaEndpoint, ITag tag, string searchTerm)
            : this(mediaEndpoint.Id, tag, searchTerm)
        {
        }

        public CacheIdFactory(string mediaEndpointId, ITag tag, string searchTerm)
          : this(null, mediaEndpointId, tag, searchTerm ?? String.Empty)
        {
        }

        internal CacheIdFactory(IMediaDatum mediaDatum, string mediaEndpointId, ITag tag, string searchTerm)
        {
            this.tag = tag;
            this.searchTerm = searchTerm;
            this.mediaDatum = mediaDatum;
            this.mediaEndpointId = mediaEndpointId;
        }

        /// <summary>
        /// Examples: a datum gives its own Id, even when an endpoint was also passed; endpoint "E"
        /// with no tag gives "E~root"; tag Id 7 gives "E~7"; tag 7 with search "abc" gives
        /// "E~7~abc". The search-term constructors turn null into an empty string, so they always
        /// yield three parts, e.g. "E~7~".
        /// </summary>
        public string GetId()
        {
            if (mediaDatum != null)
                return mediaDatum.Id;
            else if (mediaDatum == null && tag == null)
                return mediaEndpointId + "~" + "root";
            if (searchTerm != null)
                return mediaEndpointId + "~" + tag.Id + "~" + searchTerm;
            else
                return mediaEndpointId + "~" + tag.Id;
        }

        private static ITagManager tagManager = new TagManager();

        /// <summary>
        /// Returns true only for two-part keys whose second part parses as an unsigned integer the
        /// tag manager knows. "E~7" checks tag 7, while "E~root" and "E~7~abc" return false.
        /// </summary>
        public static bool IsIdForList(string sourceId)
        {
            if (!string.IsNullOrEmpty(sourceId))
            {
                string[] idParts = sourceId.Split('~');
                if (idParts.Length == 2)
                {
                    uint tagId = 0;
                    if (uint.TryParse(idParts[1], out tagId))
                    {
                        return tagManager.HasTagWithId(tagId);
                    }
                }
            }
            return false;
        }
    }

}
