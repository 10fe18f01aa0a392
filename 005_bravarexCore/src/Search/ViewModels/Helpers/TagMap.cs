/*
 * Tells which search tags each kind of media endpoint supports, and how a general tag turns into
 * the tag a given endpoint uses. A static table, built once, is keyed first by endpoint type and
 * then by sub-type, and it lists pairs of general tag and endpoint tag. SharedScope merges the
 * general tags of several endpoints into one sorted list, and EndpointTag looks up the endpoint
 * tag for one chosen general tag. An endpoint whose type or sub-type is not in the table supports
 * no tags.
 */
using bravarex.Core.Browse;
using bravarex.Core.Browse.Store;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;

namespace bravarex.Core.Search.ViewModels.Helpers
{
    public class TagMap
    {
        /// <summary>
        /// Each pair's Key is the general tag shown to the user, and its Value is the tag passed to
        /// that endpoint. For most entries both are the same tag.
        /// </summary>
        private static Dictionary<EMediaEndpointType, Dictionary<EMediaEndpointSubType, IReadOnlyCollection<KeyValuePair<ITag, ITag>>>> Map { get; }

        static TagMap()
        {
            // One TagManager instance supplies every tag in the table.
            ITagManager tagManager = new TagManager();

            Map = new Dictionary<EMediaEndpointType, Dictionary<EMediaEndpointSubType, IReadOnlyCollection<KeyValuePair<ITag, ITag>>>>
            {
                { EMediaEndpointType.Music, MusicServicesMapping(tagManager)},
                { EMediaEndpointType.StreamingService, StreamingServicesMapping(tagManager)}
            };
        }
        
        /// <summary>
        /// For Tidal, Qobuz and Deezer the general Audio.Playlist tag maps to Playlist.Playlist.
        /// TuneIn adds radio station and show tags to the artist tag, and AirableRadio offers only
        /// stations.
        /// </summary>
        private static Dictionary<EMediaEndpointSubType, IReadOnlyCollection<KeyValuePair<ITag, ITag>>> StreamingServicesMapping(ITagManager tagManager) => new Dictionary<EMediaEndpointSubType, IReadOnlyCollection<KeyValuePair<ITag, ITag>>>
        {
            {
                EMediaEndpointSubType.Tidal,
                new []
                {
                    new KeyValuePair<ITag,ITag>(tagManager.Audio.Top, tagManager.Audio.Top),
                    new KeyValuePair<ITag,ITag>(tagManager.Audio.Album, tagManager.Audio.Album),
                    new KeyValuePair<ITag,ITag>(tagManager.Audio.Artist, tagManager.Audio.Artist),
                    new KeyValuePair<ITag,ITag>(tagManager.Audio.Track, tagManager.Audio.Track),
                    new KeyValuePair<ITag,ITag>(tagManager.Audio.Playlist, tagManager.Playlist.Playlist)
                }
            },
            {
                EMediaEndpointSubType.Qobuz,
                new []
                {
                    new KeyValuePair<ITag,ITag>(tagManager.Audio.Top, tagManager.Audio.Top),
                    new KeyValuePair<ITag,ITag>(tagManager.Audio.Album, tagManager.Audio.Album),
                    new KeyValuePair<ITag,ITag>(tagManager.Audio.Artist, tagManager.Audio.Artist),
                    new KeyValuePair<ITag,ITag>(tagManager.Audio.Track, tagManager.Audio.Track),
                    new KeyValuePair<ITag,ITag>(tagManager.Audio.Playlist, tagManager.Playlist.Playlist)
                }
            },
            {
                EMediaEndpointSubType.TuneIn,
                new []
                {
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Artist, tagManager.Audio.Artist),
                    new KeyValuePair<ITag, ITag>(tagManager.Radio.Station, tagManager.Radio.Station),
                    new KeyValuePair<ITag, ITag>(tagManager.Radio.Show, tagManager.Radio.Show)
                }
            },
            {
                EMediaEndpointSubType.Deezer,
                new []
                {
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Album, tagManager.Audio.Album),
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Artist, tagManager.Audio.Artist),
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Track, tagManager.Audio.Track),
                    new KeyValuePair<ITag,ITag>(tagManager.Audio.Playlist, tagManager.Playlist.Playlist)
                }
            },
            {
                EMediaEndpointSubType.AirableRadio,
                new []
                {
                    new KeyValuePair<ITag, ITag>(tagManager.Radio.Station, tagManager.Radio.Station)
                }
            }
        };

        /// <summary>
        /// Library and UPnP map the album tag to AlbumTitle, and UPnP also maps track to Title.
        /// Device offers only track search.
        /// </summary>
        private static Dictionary<EMediaEndpointSubType, IReadOnlyCollection<KeyValuePair<ITag, ITag>>> MusicServicesMapping(ITagManager tagManager) => new Dictionary<EMediaEndpointSubType, IReadOnlyCollection<KeyValuePair<ITag, ITag>>>
        {
            {
                EMediaEndpointSubType.Library,
                new []
                {
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Album, tagManager.Audio.AlbumTitle),
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Artist, tagManager.Audio.Artist),
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Track,tagManager.Audio.Track),
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Composer, tagManager.Audio.Composer)
                }
            },
            {
                EMediaEndpointSubType.UPnP,
                new []
                {
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Album, tagManager.Audio.AlbumTitle),
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Artist, tagManager.Audio.Artist),
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Track, tagManager.Audio.Title),
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Composer, tagManager.Audio.Composer)
                }
            },
            {
                EMediaEndpointSubType.Device,
                new []
                {
                    new KeyValuePair<ITag, ITag>(tagManager.Audio.Track, tagManager.Audio.Track)
                }
            }
        };

        /// <summary>
        /// Collects the distinct Keys of all endpoints in first-seen order, then sorts them by
        /// name. Example: Library and TuneIn give Album, Artist, Track and Composer, then Station
        /// and Show, with Artist already present, so six tags in all. An empty sequence gives an
        /// empty list.
        /// </summary>
        public static IReadOnlyCollection<ITag> SharedScope(IEnumerable<MediaEndpointState> endpoints)
        {
            var tags = new List<ITag>(8);
            foreach (var endpoint in endpoints)
            {
                if (Map.TryGetValue(endpoint.Type, out var subTypesDictionary) && subTypesDictionary.TryGetValue(endpoint.SubType, out var values))
                {
                    foreach (var value in values)
                    {
                        // Contains uses the tags' Equals, so a tag offered by several endpoints
                        // appears only once.
                        if (!tags.Contains(value.Key))
                        {
                            tags.Add(value.Key);
                        }
                    }
                }
            }

            // The final order comes from TagNameComparer and not from the order of the endpoints.
            tags.Sort(new TagNameComparer());

            return tags;
        }

        /// <summary>
        /// Returns the Value paired with generalTag for this endpoint, or null when the endpoint is
        /// not in the table or doesn't offer that tag. Example: Album on a UPnP endpoint gives
        /// AlbumTitle, Audio.Playlist on Tidal gives Playlist.Playlist, and Composer on Tidal gives
        /// null.
        /// </summary>
        public static ITag EndpointTag(ITag generalTag, MediaEndpointState mep)
        {
            if (Map.TryGetValue(mep.Type, out var subTypesDictionary)  && subTypesDictionary.TryGetValue(mep.SubType, out var values))
            {
                foreach(var value in values)
                {
                    // The == operator here compares the two ITag references, because both operands
                    // are typed as the interface.
                    if(generalTag == value.Key)
                    {
                        return value.Value;
                    }
                }
            }

            return null;
        }

        private class TagNameComparer : IComparer<ITag>
        {
            /// <summary>
            /// Orders tags by Name with string.CompareTo, which compares under the current culture.
            /// </summary>
            public int Compare(ITag x, ITag y)
            {
                string nameA = x?.Name;
                string nameZ = y?.Name;

                return nameA.CompareTo(nameZ);
            }
        }
    }
}
