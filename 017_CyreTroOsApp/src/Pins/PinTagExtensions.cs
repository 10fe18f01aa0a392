/*
 * Maps media tags to pin types and says which tags can be pinned. Both members compare against
 * tags read from one private TagManager instance. ToPinType matches by reference equality, and
 * IsPinnableType uses the HashSet's equality. The set lists the same nine tags that ToPinType
 * maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App.Pins
{
    public static class PinTagExtensions
    {
        /// <summary>
        /// This field must stay declared above pinnableItems, because static initializers run in
        /// text order and the set reads it.
        /// </summary>
        private static ITagManager tagManager = new TagManager();

        private static readonly HashSet<ITag> pinnableItems = new HashSet<ITag>(
            new ITag[] {
                tagManager.Audio.Album,
                tagManager.Audio.AlbumTitle,
                tagManager.Audio.Artist,
                tagManager.Audio.Composer,
                tagManager.Audio.Playlist,
                tagManager.Playlist.Playlist,
                tagManager.Audio.Track,
                tagManager.Audio.Genre,
                tagManager.Audio.Mix
            }
        );

        /// <summary>
        /// Pairs of tags fold into one type. Album and AlbumTitle give Album, Artist and Composer
        /// give Artist, and both playlist tags give Playlist.
        /// </summary>
        public static EPinType ToPinType(this ITag typeTag)
        {
            if (typeTag == tagManager.Audio.Album 
                || typeTag == tagManager.Audio.AlbumTitle)
            {
                return EPinType.Album;
            }

            if (typeTag == tagManager.Audio.Artist
                || typeTag == tagManager.Audio.Composer)
            {
                return EPinType.Artist;
            }

            if (typeTag == tagManager.Playlist.Playlist
                || typeTag == tagManager.Audio.Playlist)
            {
                return EPinType.Playlist;
            }

            if (typeTag == tagManager.Audio.Track)
            {
                return EPinType.Track;
            }

            if (typeTag == tagManager.Audio.Genre)
            {
                return EPinType.Genre;
            }

            if (typeTag == tagManager.Audio.Mix)
            {
                return EPinType.Mix;
            }

            Do.Assert(false, "Invalid typeTag given to convert to PinType");
            // Best we can do in this situation which we don't expect...
            return EPinType.Artist;
        }

        public static bool IsPinnableType(this ITag typeTag)
        {
            return pinnableItems.Contains(typeTag);
        }
    }
}
