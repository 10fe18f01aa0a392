/*
 * Maps tag Ids to the localisation keys used to show a tag's name in search.
 */
using CyreTro.Os.App;
using System.Collections.Generic;

namespace bravarex.Core.Search.ViewModels.Helpers
{
    public static class SearchLocalisationHelper
    {
        /// <summary>
        /// This field must stay above the dictionary, because static initializers run in textual
        /// order and the dictionary reads it.
        /// </summary>
        private static ITagManager tagManager = new TagManager();
        /// <summary>
        /// Both playlist tags share one key. The collection initializer calls Add, so two tags with
        /// the same Id would make type initialization throw.
        /// </summary>
        public static Dictionary<uint, string> TagIDToLocalisationKeyDictionary { get; } = new Dictionary<uint, string>
        {
            { tagManager.Audio.Album.Id, "CyreTro.Os.App.Tags.audio.album" },
            { tagManager.Audio.Artist.Id, "CyreTro.Os.App.Tags.audio.artist" },
            { tagManager.Audio.Composer.Id, "CyreTro.Os.App.Tags.audio.composer" },
            { tagManager.Audio.Playlist.Id, "CyreTro.Os.App.Tags.audio.playlist" },
            { tagManager.Playlist.Playlist.Id, "CyreTro.Os.App.Tags.audio.playlist" },
            { tagManager.Audio.Track.Id, "CyreTro.Os.App.Tags.audio.track" },
            { tagManager.Radio.Show.Id, "CyreTro.Os.App.Tags.radio.show" },
            { tagManager.Radio.Station.Id, "CyreTro.Os.App.Tags.radio.station" },
            { tagManager.Audio.Podcast.Id, "CyreTro.Os.App.Tags.audio.podcast" }
        };

    }
}
