/*
 * Builds datums for Deezer items from Airable V2. It handles playlist, mix, podcast and episode
 * item types itself and passes every other type to a shared AirableMediaDatumFactoryV2. That
 * shared factory is built with the "deezer2" pin service id and this class's ContainsToType
 * callback, so common items pin under the same id as the ones built here. Chart playlists are
 * rebuilt as directories, so they get directory typing and pinning rules instead of playlist ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Airable.MediaEndpoint.V2;
using Airable.V2.Deezer.Objects;
using Airable.V2.Objects;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;

namespace Airable.MediaEndpoint.V2.Deezer
{
    public class DeezerMediaDatumFactory : IAirableMediaDatumFactory
    {
        /// <summary>
        /// Used both for pins created here and for pins created by the shared factory.
        /// </summary>
        private const string kPinServiceId = "deezer2";

        private readonly string deviceId;
        private readonly ITagManager tagManager;
        private readonly IBrowseTreeSupport browseTreeSupport;
        private readonly AirableMediaDatumFactoryV2 commonItemFactory;

        public DeezerMediaDatumFactory(string deviceId, ITagManager tagManager, IBrowseTreeSupport browseTreeSupport, bool disableContainerPins)
        {
            this.deviceId = deviceId;
            this.tagManager = tagManager;
            this.browseTreeSupport = browseTreeSupport;
            // Passing ContainsToType lets directories built by the shared factory, including
            // converted chart playlists, map "genres", "charts" and "collection".
            commonItemFactory = new AirableMediaDatumFactoryV2(tagManager, kPinServiceId, deviceId, browseTreeSupport, ContainsToType, disableContainerPins);
        }

        public IMediaDatum CreateContainer(IAirableObject obj, int index)
        {
            switch (obj.ItemType)
            {
                case "playlist":
                    return CreatePlaylistOrChartDirectory(obj as Playlist);
                case "mix":
                    return CreateMix(obj as Mix);
                case "podcast":
                    return CreatePodcast(obj as Podcast);
                case "episode":
                    return CreateEpisode(obj as Episode);
                default:
                    return commonItemFactory.CreateContainer(obj, index);
            }
        }

        private IMediaDatum CreatePlaylistOrChartDirectory(Playlist playlist)
        {
            // A playlist whose contains list has "charts:tracks" is copied into a Directory that
            // keeps its id, title, URL, images, contains and browse content. The conversion makes
            // the disableContainerPins check apply to it.
            if (playlist.Contains != null && playlist.Contains.Contains("charts:tracks"))
            {
                var directory = new Directory(new AirableObjectId(playlist.ServiceId, playlist.ItemType, playlist.ItemId), playlist.Title, playlist.Url, null, playlist.Images, playlist.Contains, playlist.BrowseContent);
                return commonItemFactory.CreateContainerFromDirectory(directory);
            }

            return commonItemFactory.CreatePlaylist(playlist);
        }

        public IMediaDatum CreateMix(Mix mix)
        {
            var datum = browseTreeSupport.CreateMix(null, mix.ItemId);
            datum.Add(tagManager.Container.Title, mix.Title);
            AirableMediaDatumFactoryV2.AddImageUrls(datum, tagManager.Container.Artwork, mix.Images, AirableMediaDatumFactoryV2.kMinArtworkSizeCutoff);
            if (!string.IsNullOrEmpty(mix.Url))
            {
                // The play source is the service id with "2" appended, so "svc" becomes "svc2".
                // The Radio pin ignores disableContainerPins.
                string idPrefix = mix.ServiceId + "2";
                datum.Add(tagManager.Audio.Uri, AirableMediaDatumFactoryV2.CreateMixUrlV2(idPrefix, mix.Url, deviceId));
                datum.AddPinInformation(tagManager, EPinType.Radio, kPinServiceId, mix.Url, deviceId);
            }

            return datum;
        }

        public IMediaDatum CreatePodcast(Podcast podcast)
        {
            var datum = browseTreeSupport.CreatePodcast(null, podcast.ItemId);
            datum.Add(tagManager.Audio.Title, podcast.Title);
            // Podcasts carry both a title and a description, unlike the other kinds built here.
            datum.Add(tagManager.Audio.Description, podcast.Description);
            AirableMediaDatumFactoryV2.AddImageUrls(datum, tagManager.Container.Artwork, podcast.Images, AirableMediaDatumFactoryV2.kMinArtworkSizeCutoff);
            datum.Add(tagManager.Browse.Link, podcast.Url);

            if (!string.IsNullOrEmpty(podcast.Url))
            {
                datum.AddPinInformation(tagManager, EPinType.AudioPodcast, kPinServiceId, podcast.Url, deviceId);
            }

            return datum;
        }

        public IMediaDatum CreateEpisode(Episode episode)
        {
            var datum = browseTreeSupport.CreateEpisode(null, episode.ItemId);
            datum.Add(tagManager.Audio.Title, episode.Title);
            AirableMediaDatumFactoryV2.AddImageUrls(datum, tagManager.Container.Artwork, episode.Images, AirableMediaDatumFactoryV2.kMinArtworkSizeCutoff);
            // The published value uses DateTime.ToString with no format, so its text depends on
            // the current culture.
            if (episode.ReleaseDate.HasValue)
            {
                datum.Add(tagManager.Audio.Published, episode.ReleaseDate.Value.ToString());
            }

            datum.Add(tagManager.Audio.Duration, episode.Duration.ToString());
            // The URI is added even when Url is empty, and its episodeId field holds the episode's
            // Url rather than its ItemId.
            datum.Add(tagManager.Audio.Uri, CreateEpisodeUriV2(episode.ServiceId, episode.Url, deviceId));
            return datum;
        }

        private static string CreateEpisodeUriV2(string serviceId, string episodeId, string deviceId)
        {
            return serviceId + "://episode?version=1&episodeId=" + episodeId + "&deviceId=" + deviceId;
        }

        /// <summary>
        /// Values that are not mapped return an empty array, never null, so the directory keeps
        /// only its own tags.
        /// </summary>
        private IEnumerable<ITag> ContainsToType(string containsValue)
        {
            switch (containsValue)
            {
                case "genres":
                    return new[] { tagManager.Audio.Genre };
                case "charts":
                case "collection":
                    return new[] { tagManager.Container.Title };
            }

            return Array.Empty<ITag>();
        }
    }
}
