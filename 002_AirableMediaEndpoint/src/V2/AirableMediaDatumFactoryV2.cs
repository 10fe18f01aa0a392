/*
 * Turns Airable V2 objects into media datums for a browse tree. CreateContainer chooses a builder
 * from the object's ItemType string. Each builder asks browseTreeSupport for a datum of the right
 * kind, then adds title, artwork, browse-link, action and pin tags taken from tagManager. Static
 * helpers filter artwork by size, copy favourite and playlist action URLs, and build playback
 * URIs, and the Deezer factory calls them directly. The constructor fixes the device id, pin
 * service id and pin switch that every builder shares, plus a callback for directory "contains"
 * values that this class does not map itself. disableContainerPins only suppresses pins for
 * listings, directories and genres; the other kinds pin whenever they have a URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Airable.V2.Objects;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using CyreTro.Os.App.Support.Extensions;

namespace Airable.MediaEndpoint.V2
{
    internal class AirableMediaDatumFactoryV2
    {
        /// <summary>
        /// An image is kept only if both its height and its width are strictly greater than this
        /// value, so a 128x128 image is dropped and a 129x129 one is kept. The Deezer factory
        /// passes the same cutoff.
        /// </summary>
        public const int kMinArtworkSizeCutoff = 128;

        private readonly string deviceId;
        private readonly string pinServiceId;
        private readonly ITagManager tagManager;
        private readonly bool disableContainerPins;
        private readonly IBrowseTreeSupport browseTreeSupport;
        /// <summary>
        /// Called by CreateContainerFromDirectory only for contains values that its own switch does
        /// not match. A null result adds nothing.
        /// </summary>
        private readonly Func<string, IEnumerable<ITag>> containsToType;

        public AirableMediaDatumFactoryV2(ITagManager tagManager, string pinServiceId, string deviceId, IBrowseTreeSupport browseTreeSupport, Func<string, IEnumerable<ITag>> containsToType, bool disableContainerPins)
        {
            this.deviceId = deviceId;
            this.pinServiceId = pinServiceId;
            this.tagManager = tagManager;
            this.browseTreeSupport = browseTreeSupport;
            this.containsToType = containsToType;
            this.disableContainerPins = disableContainerPins;
        }

        /// <summary>
        /// The ItemType string, not the runtime class, picks the builder, and each `as` cast yields
        /// null if the two disagree. index is used only for tracks.
        /// </summary>
        public IMediaDatum CreateContainer(IAirableObject obj, int index)
        {
            switch (obj.ItemType)
            {
                case "album":
                    return CreateAlbum(obj as Album);
                case "artist":
                    return CreateArtist(obj as Artist);
                case "directory":
                    return CreateContainerFromDirectory(obj as Directory);
                case "filter":
                    return CreateFilter(obj as Filter);
                case "genre":
                    return CreateGenre(obj as Genre);
                case "language":
                    return CreateLanguage(obj as Language);
                case "listing":
                    return CreateContainerFromListing(obj as Listing);
                case "place":
                    return CreatePlace(obj as Place);
                case "playlist":
                    return CreatePlaylist(obj as Playlist);
                case "program":
                    return CreateProgram(obj as Program);
                case "track":
                    return CreateTrack(obj as Track, index);
                // Unrecognised item types become a plain container whose title is built from the
                // service id, item type and item id.
                default:
                    return CreateUnknownContainer(obj);
            }
        }

        public IMediaDatum CreateFilter(Filter filter)
        {
            return CreateContainerFromGenericItem(filter.ServiceId, filter.ItemId, filter.Title, filter.Url);
        }

        public IMediaDatum CreateLanguage(Language language)
        {
            return CreateContainerFromGenericItem(language.ServiceId, language.ItemId, language.Title, language.Url);
        }

        public IMediaDatum CreatePlace(Place place)
        {
            return CreateContainerFromGenericItem(place.ServiceId, place.ItemId, place.Title, place.Url);
        }

        /// <summary>
        /// Shared by filters, languages and places: a container typed only by Container.Title that
        /// gets a title and browse link, but no artwork and no pin.
        /// </summary>
        public IMediaDatum CreateContainerFromGenericItem(string serviceId, string itemId, string title, string url)
        {
            var datum = browseTreeSupport.CreateContainer(null, serviceId, itemId, tagManager.Container.Title);
            datum.Add(tagManager.Container.Title, title);
            datum.Add(tagManager.Browse.Link, url);
            return datum;
        }

        public IMediaDatum CreateContainerFromListing(Listing listing)
        {
            var datum = browseTreeSupport.CreateContainer(null, listing.ServiceId, listing.ItemId, tagManager.Container.Title);

            datum.Add(tagManager.Container.Title, listing.Title);

            AddImageUrls(datum, tagManager.Container.Artwork, listing.Images, kMinArtworkSizeCutoff);

            datum.Add(tagManager.Browse.Link, listing.Url);

            // A pin needs a non-empty URL because the URL is the value the pin records.
            if (!disableContainerPins && !String.IsNullOrEmpty(listing.Url))
            {
                datum.AddPinInformation(tagManager, EPinType.AirableListing, pinServiceId, listing.Url, deviceId);
            }


            return datum;
        }

        public IMediaDatum CreateContainerFromDirectory(Directory directory)
        {
            // The id falls back in order: the item id itself, then a hash of the URL, then a
            // string built from context, title and contains.
            String itemId = directory.ItemId;

            if (String.IsNullOrEmpty(itemId))
            {
                if (!String.IsNullOrEmpty(directory.Url))
                {
                    itemId = Hash.Create(directory.Url).ToString();
                }
                else
                {
                    // Worked example with no context, title "Top Picks" and contains
                    // ["content:albums", "content:tracks"]: the result is
                    // "Top_Pickscontent:albums_content:tracks". The title and the contains list
                    // are not separated.
                    System.Text.StringBuilder builder = new System.Text.StringBuilder(256);

                    if (directory.Context != null)
                    {
                        builder.Append(directory.Context.ItemType);
                        builder.Append('/');
                        builder.Append(directory.Context.ItemId);
                        builder.Append('/');
                    }

                    if (!String.IsNullOrEmpty(directory.Title))
                    {
                        builder.Append(directory.Title.Replace(' ', '_'));
                    }

                    builder.Append(String.Join("_", directory.Contains));

                    itemId = builder.ToString();
                }
            }

            // The type list always starts with Container.Title, and each contains value appends
            // its tags. Tags can repeat: albums and tracks both add Audio.Tracks.
            List<ITag> datumType = new List<ITag>(2);

            datumType.Add(tagManager.Container.Title);

            foreach (var contains in directory.Contains)
            {
                switch (contains)
                {
                    case "content:albums":
                        datumType.Add(tagManager.Audio.Album);
                        datumType.Add(tagManager.Audio.Tracks);
                        break;
                    case "content:artists":
                        datumType.Add(tagManager.Audio.Artist);
                        break;
                    case "content:playlists":
                        datumType.Add(tagManager.Playlist.Playlist);
                        datumType.Add(tagManager.Audio.Tracks);
                        break;
                    case "content:tracks":
                        datumType.Add(tagManager.Audio.Tracks);
                        break;
                    case "content:mixes":
                        datumType.Add(tagManager.Audio.Mix);
                        break;
                    case "content:podcasts":
                        datumType.Add(tagManager.Audio.Podcast);
                        datumType.Add(tagManager.Audio.Episode);
                        break;

                    default:
                        // Any value not matched above is handed to the injected callback.
                        IEnumerable<ITag> specificDatumType = containsToType(contains);

                        if (specificDatumType != null)
                        {
                            datumType.AddRange(specificDatumType);
                        }

                        break;

                }
            }

            // The accumulated tags become the datum's type list, and the possibly synthesized id
            // becomes its identity.
            var datum = browseTreeSupport.CreateContainer(null, directory.ServiceId, itemId, datumType.ToArray());

            datum.Add(tagManager.Container.Title, directory.Title);

            AddImageUrls(datum, tagManager.Container.Artwork, directory.Images, kMinArtworkSizeCutoff);

            datum.Add(tagManager.Browse.Link, directory.Url);

            if (!disableContainerPins && !String.IsNullOrEmpty(directory.Url))
            {
                datum.AddPinInformation(tagManager, EPinType.AirableListing, pinServiceId, directory.Url, deviceId);
            }

            return datum;
        }

        public IMediaDatum CreateProgram(Program program)
        {
            // A program becomes a mix. When it has a URL it gets a playback URI and a Radio pin,
            // and disableContainerPins is not checked.
            var datum = browseTreeSupport.CreateMix(null, program.ItemId);

            datum.Add(tagManager.Container.Title, program.Title);

            AddImageUrls(datum, tagManager.Container.Artwork, program.Images, kMinArtworkSizeCutoff);

            if (!String.IsNullOrEmpty(program.Url))
            {
                // The program's own ServiceId is the play source, and its URL is Base64-encoded
                // inside the mix URL.
                datum.Add(tagManager.Audio.Uri, CreateMixUrlV2(program.ServiceId, program.Url, deviceId));
                datum.AddPinInformation(tagManager, EPinType.Radio, pinServiceId, program.Url, deviceId);
            }

            return datum;
        }

        public IMediaDatum CreateUnknownContainer(IAirableObject obj)
        {
            var datum = browseTreeSupport.CreateContainer(null, obj.ServiceId, obj.ItemId, tagManager.Container.Title);
            datum.Add(tagManager.Container.Title, String.Join("-", obj.ServiceId, obj.ItemType, obj.ItemId));
            return datum;
        }

        public IMediaDatum CreateTrack(Track track, int index)
        {
            // The track is created with no type tags, unlike the container builders.
            var datum = browseTreeSupport.CreateContainer(null, track.ServiceId, track.ItemId);

            datum.Add(tagManager.Audio.Title, track.Title);

            if (!String.IsNullOrEmpty(track.Album?.Title))
            {
                datum.AddAlbumTitleTag(track.Album.Title);
            }

            if (!String.IsNullOrEmpty(track.Album?.Artist?.Title))
            {
                datum.AddAlbumArtistNameTag(track.Album.Artist.Title);
            }

            if (!String.IsNullOrEmpty(track.Artist?.Title))
            {
                datum.Add(tagManager.Audio.Artist, track.Artist.Title);
            }

            // index is the zero-based position in the listing, so the track number is one more:
            // index 0 becomes "1".
            datum.Add(tagManager.Audio.Track, (index + 1).ToString());

            // Only a null track image list falls back to the album's images and then to an empty
            // array. An empty but non-null list does not fall back.
            IReadOnlyList<Image> images = track.Images ?? track.Album?.Images ?? new Image[0];

            AddImageUrls(datum, tagManager.Audio.Artwork, images, kMinArtworkSizeCutoff);

            datum.Add(tagManager.Audio.Duration, track.Duration.ToString());

            // A play URI is added only when at least one stream is listed. The URI refers to the
            // track by its service and item id, not to any stream.
            if (track?.Streams?.Any() == true)
            {
                datum.Add(tagManager.Audio.Uri, CreateTrackUriV2(track.ServiceId, track.ItemId, deviceId));
            }

            // Favourite and playlist actions are both read from the track's action collection.
            AddFavouritingInformation(datum, tagManager, track.Actions);
            AddPlaylistManagementInformation(datum, tagManager, track.Actions);

            if (!String.IsNullOrEmpty(track.Url))
            {
                datum.AddPinInformation(tagManager, EPinType.Track, pinServiceId, track.Url, deviceId);
            }

            return datum;
        }

        public IMediaDatum CreateAlbum(Album album)
        {
            var datum = browseTreeSupport.CreateAlbum(null, album.ItemId);

            datum.Add(tagManager.Audio.AlbumTitle, album.Title);

            if (!String.IsNullOrEmpty(album.Artist?.Title))
            {
                datum.Add(tagManager.Audio.Artist, album.Artist.Title);
            }

            // A negative count is treated as unknown and replaced by the Tracks collection size,
            // or 0 if that is absent. A count of zero adds no tag. Example: NumberOfTracks -1 with
            // a collection size of 12 gives "12".
            uint numberOfTracks = album.NumberOfTracks < 0 ? album.Tracks?.CollectionDetails?.Size ?? 0 : album.NumberOfTracks;
            if (numberOfTracks > 0)
            {
                datum.Add(tagManager.Audio.Tracks, numberOfTracks.ToString());
            }

            if (album.ReleaseDate.HasValue)
            {
                // ToShortDateString formats the date in the current culture, so this string is
                // culture-dependent.
                datum.Add(tagManager.Audio.Availability, album.ReleaseDate.Value.ToShortDateString());
            }

            AddImageUrls(datum, tagManager.Audio.Artwork, album.Images, kMinArtworkSizeCutoff);

            datum.Add(tagManager.Browse.Link, album.Url);

            AddFavouritingInformation(datum, tagManager, album.Actions);

            if (!String.IsNullOrEmpty(album.Url))
            {
                datum.AddPinInformation(tagManager, EPinType.Album, pinServiceId, album.Url, deviceId);
            }

            return datum;
        }

        public IMediaDatum CreatePlaylist(Playlist playlist)
        {
            var datum = browseTreeSupport.CreatePlaylist(null, playlist.ItemId);

            // The same title is stored under three tags: playlist title, container title and
            // playlist-title.
            datum.Add(tagManager.Playlist.Title, playlist.Title);
            datum.Add(tagManager.Container.Title, playlist.Title);

            datum.Add(tagManager.Playlist.PlaylistTitle, playlist.Title);

            // Same unknown-count fallback as CreateAlbum, but the value goes into Playlist.Tracks.
            uint numberOfTracks = playlist.NumberOfTracks < 0 ? playlist?.Tracks?.CollectionDetails?.Size ?? 0 : playlist.NumberOfTracks;
            if (numberOfTracks > 0)
            {
                datum.Add(tagManager.Playlist.Tracks, numberOfTracks.ToString());
            }

            AddImageUrls(datum, tagManager.Audio.Artwork, playlist.Images, kMinArtworkSizeCutoff);

            datum.Add(tagManager.Browse.Link, playlist.Url);

            AddFavouritingInformation(datum, tagManager, playlist.Actions);
            AddPlaylistManagementInformation(datum, tagManager, playlist.Actions);

            if (!String.IsNullOrEmpty(playlist.Url))
            {
                datum.AddPinInformation(tagManager, EPinType.Playlist, pinServiceId, playlist.Url, deviceId);
            }

            return datum;
        }

        public IMediaDatum CreateArtist(Artist artist)
        {
            var datum = browseTreeSupport.CreateArtist(null, artist.ItemId);

            datum.Add(tagManager.Audio.Artist, artist.Title);

            AddImageUrls(datum, tagManager.Audio.Artwork, artist.Images, kMinArtworkSizeCutoff);

            datum.Add(tagManager.Browse.Link, artist.Url);

            AddFavouritingInformation(datum, tagManager, artist.Actions);

            if (!String.IsNullOrEmpty(artist.Url))
            {
                String url = artist.Url;
                datum.AddPinInformation(tagManager, EPinType.AudioArtist, pinServiceId, url, deviceId);
            }

            return datum;
        }

        public IMediaDatum CreateGenre(Genre genre)
        {
            // Genre containers are typed by Audio.Genre rather than Container.Title.
            var datum = browseTreeSupport.CreateContainer(null, genre.ServiceId, genre.ItemId, tagManager.Audio.Genre);

            datum.Add(tagManager.Container.Title, genre.Title);

            AddImageUrls(datum, tagManager.Container.Artwork, genre.Images, kMinArtworkSizeCutoff);

            datum.Add(tagManager.Browse.Link, genre.Url);

            AddFavouritingInformation(datum, tagManager, genre.Actions);

            if (!disableContainerPins && !String.IsNullOrEmpty(genre.Url))
            {
                datum.AddPinInformation(tagManager, EPinType.AudioGenre, pinServiceId, genre.Url, deviceId);
            }

            return datum;
        }

        /// <summary>
        /// Images are ordered by ascending height, so smaller artwork is added first. Example with
        /// cutoff 128 and heights 64, 300 and 600 (widths also above 128): the 300 image is added,
        /// then the 600 image. A null collection adds nothing.
        /// </summary>
        public static void AddImageUrls(MediaDatum datum, ITag artworkTag, IEnumerable<Image> images, int minSize)
        {
            if (images != null)
            {
                foreach (var image in images.OrderBy(x => x.Height))
                {
                    if (image.Height > minSize && image.Width > minSize)
                    {
                        datum.Add(artworkTag, image.Url);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first favourite-related action counts. AddToFavourites means the item is not
        /// yet favourited, and RemoveFromFavourites means it is. When neither is present, no tag is
        /// added.
        /// </summary>
        public static void AddFavouritingInformation(MediaDatum datum, ITagManager tagManager, ActionCollection actions)
        {
            // Apply favouriting information.

            bool canFavouriteTrack = false;
            bool isFavouritedTrack = false;
            string favouritingUrl = String.Empty;

            if (actions == null || actions.CollectionActions == null || actions.CollectionActions.Count == 0)
            {
                return;
            }

            foreach (var action in actions.CollectionActions)
            {
                if (action.ActionType == EActionType.AddToFavourites)
                {
                    canFavouriteTrack = true;
                    isFavouritedTrack = false;
                    favouritingUrl = action.Url;
                    break;
                }
                else if (action.ActionType == EActionType.RemoveFromFavourites)
                {
                    canFavouriteTrack = true;
                    isFavouritedTrack = true;
                    favouritingUrl = action.Url;
                    break;
                }
            }

            if (canFavouriteTrack)
            {
                // Favourited is stored as bool.ToString(), that is "True" or "False", next to the
                // URL that toggles it.
                datum.Add(tagManager.Audio.Favourited, isFavouritedTrack.ToString());
                datum.Add(tagManager.Browse.Favourites, favouritingUrl);
            }
        }

        /// <summary>
        /// Unlike favouriting, every matching action adds a value, so two AddToPlaylist actions
        /// give two AddTo URLs. Other action types are ignored.
        /// </summary>
        public static void AddPlaylistManagementInformation(MediaDatum datum, ITagManager tagManager, ActionCollection actions)
        {
            // Apply playlist information.

            if (actions == null || actions.PlaylistActions == null || actions.PlaylistActions.Count == 0)
            {
                return;
            }

            foreach (var action in actions.PlaylistActions)
            {
                if (action.ActionType == EActionType.AddToPlaylist)
                {
                    datum.Add(tagManager.Playlist.AddTo, action.Url);
                }
                else if (action.ActionType == EActionType.RemoveFromPlaylist)
                {
                    datum.Add(tagManager.Playlist.RemoveFrom, action.Url);
                }
                else if (action.ActionType == EActionType.DeletePlaylist)
                {
                    datum.Add(tagManager.Playlist.Delete, action.Url);
                }
            }
        }

        public static string CreateTrackUriV2(string serviceId, string trackId, string deviceId)
        {
            return serviceId + "://track?version=2&trackId=" + trackId + "&deviceId=" + deviceId;
        }

        public static string CreateMixUrlV2(string serviceId, string mixUrl, string deviceId)
        {
            // This is standard Base64 of the UTF-8 bytes, so the result can contain '+', '/' and
            // '='. These characters go into the query string as they are.
            string urlEncodedMixUrl = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(mixUrl));
            return "play?source=" + serviceId + "&mix=" + urlEncodedMixUrl + "&deviceId=" + deviceId;
        }
    }
}
