/*
 * Turns catalogue objects from a streaming service (tracks, albums, artists, playlists, mixes and
 * search top hits) into tagged MediaDatum nodes of a browse tree, and builds the pin URIs that let
 * a node be reopened later. Each Create method asks browseTreeSupport for a bare node of the right
 * kind, then adds tags through tagManager and the MediaDatum extension helpers. Tracks read tags
 * from their parent node, so a playlist or album parent must be built before its tracks, because
 * the parent's playlist type, container id, published date and title shape the child. Pins combine
 * kPinMode, tokenId and an encoded request path from requestFactory. For plain containers,
 * ConfigureContainerPins picks the pin from the browse root and level found above the parent.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using CyreTro.Os.App.Support.Types;
using CyreTro.Os.App.Support.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Tidal.MediaEndpoint
{
    public class TidalMediaDatumFactory
    {
        /// <summary>
        /// Mode string written into every pin URI and every Pins.Mode tag this class produces, so
        /// all of its pins share one mode.
        /// </summary>
        internal const string kPinMode = "tidal";
        private readonly meldaTo.ILog log;
        /// <summary>
        /// Copied once from the session options in the constructor; it goes into every track stream
        /// URI and every pin URI, so a later change to the options is not seen here.
        /// </summary>
        private readonly string tokenId;
        private readonly ITagManager tagManager;
        /// <summary>
        /// Invoked only when a favourites pin is built, so the user id is read at that moment
        /// rather than at construction.
        /// </summary>
        private readonly Func<string> userIdFunc;
        /// <summary>
        /// Built from options.BaseUri; in this class its requests are only turned into URL paths,
        /// which are encoded and stored in pin queries.
        /// </summary>
        private readonly TidalRequestFactory requestFactory;
        private readonly IBrowseTreeSupport browseTreeSupport;

        /// <summary>
        /// These four values are matched against ITopHit.Type in CreateItemFromTopHit; any other
        /// type falls to the logged default case.
        /// </summary>
        private const string kDynamicItemAlbumType = "ALBUMS";
        private const string kDynamicItemArtistType = "ARTISTS";
        private const string kDynamicItemTrackType = "TRACKS";
        private const string kDynamicItemPlaylistsType = "PLAYLISTS";

        public TidalMediaDatumFactory(meldaTo.ILog log
            , ITagManager tagManager
            , IBrowseTreeSupport browseTreeSupport
            , TidalSessionOptions options
            , Func<string> userIdFunc)
        {
            this.log = log;
            this.tagManager = tagManager;
            this.userIdFunc = userIdFunc;
            this.browseTreeSupport = browseTreeSupport;

            tokenId = options.TokenId;
            requestFactory = new TidalRequestFactory(options.BaseUri);
        }

        public IBrowseTreeSupport Support => browseTreeSupport;

        /// <summary>
        /// Copies the loosely typed top-hit value into the concrete model that matches its type,
        /// then hands it to the matching Create method, so a top hit gets the same tags and pins as
        /// a browsed item. Missing nullable numbers become 0 through GetValueOrDefault before the
        /// unsigned casts.
        /// </summary>
        public IMediaDatum CreateItemFromTopHit(ITopHit topHit)
        {
            IMediaDatum item = null;

            // A fresh unnamed container with the Top tag is built on every call and used only as
            // the parent of the new item. Nothing else in this method adds it to a tree.
            MediaDatum featured = browseTreeSupport.CreateContainer(null, string.Empty, string.Empty, tagManager.Audio.Top);

            Value topHitValue = topHit.Value;

            switch (topHit.Type)
            {
                case kDynamicItemTrackType:
                    // Only the first listed artist is kept. The as-casts give null when the
                    // value's Album or artist is not of the concrete class, and then CreateTrack
                    // falls back to parent tags for the album id.
                    var track = new Track
                    {
                        Id = (uint)topHitValue.Id.GetValueOrDefault(),
                        Title = topHitValue.Title,
                        DurationInternal = (int)topHitValue.Duration.GetValueOrDefault(),
                        VolumeNumber = (uint)topHitValue.VolumeNumber.GetValueOrDefault(),
                        Version = topHitValue.Version,
                        Popularity = (uint)topHitValue.Popularity,
                        Copyright = topHitValue.Copyright,
                        Description = topHitValue.Description,
                        Url = topHitValue.Url,
                        ReleaseDate = topHitValue.ReleaseDate,
                        AlbumInternal = topHitValue.Album as Album,
                        ArtistInternal = topHitValue.Artists.First() as Artist,
                        StreamReady = topHitValue.StreamReady.GetValueOrDefault(),
                        StreamStartDate = topHitValue.StreamStartDate,
                        AllowStreaming = topHitValue.AllowStreaming.GetValueOrDefault(),
                    };
                    item = CreateTrack(featured, track);
                    break;
                case kDynamicItemAlbumType:
                    // The same Cover value feeds both Cover and ArtworkId, so both hold the same
                    // string.
                    var album = new Album
                    {
                        Id = (uint)topHitValue.Id.GetValueOrDefault(),
                        Title = topHitValue.Title,
                        DurationInternal = (int)topHitValue.Duration.GetValueOrDefault(),
                        NumberOfTracks = (uint)topHitValue.NumberOfTracks.GetValueOrDefault(),
                        NumberOfVolumes = (uint)topHitValue.NumberOfVolumes.GetValueOrDefault(),
                        Copyright = topHitValue.Copyright,
                        Type = topHitValue.Type,
                        Url = topHitValue.Url,
                        AlbumCover = topHitValue.Album?.AlbumCover,
                        Cover = topHitValue.Cover.GetValueOrDefault().ToString(),
                        ArtistInternal = topHitValue.Artists.First() as Artist,
                        ArtworkId = topHitValue.Cover.GetValueOrDefault().ToString(),
                    };
                    item = CreateAlbum(featured, album);
                    break;
                case kDynamicItemArtistType:
                    // An artist top hit carries only id, name, url and picture; nothing else is
                    // copied.
                    var artist = new Artist
                    {
                        Id = (uint)topHitValue.Id.GetValueOrDefault(),
                        Name = topHitValue.Name,
                        Url = topHitValue.Url,
                        PictureID = topHitValue.Picture,
                    };
                    item = CreateArtist(featured, artist);
                    break;
                case kDynamicItemPlaylistsType:
                    // Playlists are keyed by Uuid, not Id. The Uuid string becomes the node id and
                    // the key of the playlist's track request.
                    var playlist = new Playlist
                    {
                        Uuid = topHitValue.Uuid.GetValueOrDefault().ToString(),
                        Title = topHitValue.Title,
                        NumberOfTracks = (uint)topHitValue.NumberOfTracks.GetValueOrDefault(),
                        Description = topHitValue.Description,
                        Url = topHitValue.Url,
                        Type = topHitValue.Type,
                        SquareArtworkId = topHitValue.SquareImage.GetValueOrDefault().ToString(),
                    };
                    item = CreatePlaylist(featured, playlist);
                    break;
                default:
                    // An unrecognised type is logged and still yields an item rather than null.
                    string feedback = $"Dynamic item type was not recognised. The item's type was {topHit.Type}.";
                    log.Write(feedback);
                    // The node id falls back in order: the value's Id as text, else its Title,
                    // else the raw hit type. The resulting album node gets no tags or pins here.
                    item = browseTreeSupport.CreateAlbum(null, topHitValue?.Id?.ToString() ?? topHitValue.Title ?? topHit.Type, null);
                    break;
            }

            return item;
        }

        /// <summary>
        /// Builds a track with its normal track and disc numbers; the three-argument overload can
        /// leave them out.
        /// </summary>
        public IMediaDatum CreateTrack(IMediaDatum parentDatum, ITrack track)
        {
            return CreateTrack(parentDatum, track, true);
        }

        /// <summary>
        /// Builds a playable track node. Several tags fall back to the parent node, so the result
        /// depends on what the parent carries: album artist, album id, published date and playlist
        /// type all come from it when the track lacks them. includeTrackNumber matters only when
        /// the parent has no playlist type.
        /// </summary>
        public IMediaDatum CreateTrack(IMediaDatum parentDatum, ITrack track, bool includeTrackNumber)
        {
            // The node id is the numeric track id as a decimal string, e.g. 42 gives "42".
            MediaDatum datum = browseTreeSupport.CreateTrack(parentDatum, $"{track.Id}");

            // Unconditionally set metadata that will always be at least empty
            string title = track.Title;
            datum.Add(tagManager.Audio.Title, title);
            datum.Add(tagManager.Audio.Artist, track.ArtistName);
            // The album artist always comes from the parent, never from the track itself.
            datum.AddAlbumArtistFromParentDatum(parentDatum);

            if (!string.IsNullOrEmpty(track.ArtistId))
            {
                datum.AddArtistIdTag(track.ArtistId);
            }

            datum.Add(tagManager.Audio.Album, track.AlbumName);
            datum.Add(tagManager.Audio.AlbumTitle, track.AlbumName);
            // The stream URI is added only when the track is both allowed and ready to stream.
            // Without it the node still lists but carries no playable URI.
            if (track.AllowStreaming && track.StreamReady)
            {
                datum.Add(tagManager.Audio.Uri, CreateUri(track.Id, tokenId));
            }
            // Three artwork URIs are stored in the order small, medium, large.
            datum.Add(tagManager.Audio.Artwork, new MediaValue(new[] { track.ArtworkUri(EArtworkResolution.kSmall),
                                                                    track.ArtworkUri(EArtworkResolution.kMedium),
                                                                    track.ArtworkUri(EArtworkResolution.kLarge) }, null, false));
            datum.Add(tagManager.Audio.Duration, track.Duration.ToString());
            datum.Add(tagManager.Audio.Description, track.Description);

            // The browse id is the same decimal id used as the node id above.
            datum.AddBrowseIDTag(track.Id.ToString());
            // The track's own album id wins; otherwise the parent's Container.Id is used, e.g. a
            // track under album node "55" with no AlbumId gets "55". If neither exists, an empty
            // string is stored, so the tag is always present.
            var albumId = track?.AlbumId
                ?? parentDatum?[tagManager.Container.Id]?.Value;
            datum.AddAlbumId(albumId ?? string.Empty);

            if (track.Mixes?.TrackMix != null)
            {
                datum.AddMixTag(track.Mixes.TrackMix);
            }

            // An unparseable or missing release date falls back to the parent's Published value,
            // and is left off when the parent has none.
            if (DateTime.TryParse(track.ReleaseDate, out DateTime result))
            {
                datum.AddPublishedDateTagDateTag(result);
            }
            else if (parentDatum != null)
            {
                if (parentDatum[tagManager.Audio.Published]?.Value != null)
                {
                    datum.AddPublishedDateTagDateTag(parentDatum[tagManager.Audio.Published].Value);
                }
            }

            // Any parent with a parseable playlist type suppresses the normal track and disc
            // numbers. Only the user's playlists then add the playlist position and
            // remove-from-playlist support. Managed playlists add no number at all.
            if (Enum.TryParse<EPlaylistType>(parentDatum?[tagManager.Playlist.PlaylistType]?.Value, out EPlaylistType playlistType))
            {
                if (playlistType == EPlaylistType.User)
                {
                    // The track's OriginalIndex, not its TrackNumber, is written as the track
                    // number here.
                    datum.AddTrackNumberTag(track.OriginalIndex.ToString());

                    // The parent's browse id is the key for removal. When it is empty, the track
                    // is still numbered but gets no remove support.
                    string playListuuid = parentDatum?[tagManager.Browse.Id]?.Value;
                    if (!string.IsNullOrEmpty(playListuuid))
                    {
                        datum.AddPlaylistRemoveFromSupport(playListuuid);
                    }
                }
            }
            else if (includeTrackNumber)
            {
                // Reached only when the parent has no parseable playlist type and the caller asked
                // for numbers.
                datum.Add(tagManager.Audio.Track, track.TrackNumber.ToString());
                // A volume number of zero adds no disc tag, e.g. VolumeNumber 0 gives a track tag
                // only.
                if (track.VolumeNumber != 0)
                {
                    datum.Add(tagManager.Audio.Disc, track.VolumeNumber.ToString());
                }
            }

            // The text stays "Unavailable" unless StreamStartDate parses to a date other than
            // DateTime.MinValue.
            string availabilityStr = "Unavailable";
            var streamStartDate = DateTime.MinValue;
            if (DateTime.TryParse(track.StreamStartDate, out streamStartDate) && streamStartDate != DateTime.MinValue)
            {
                if (track.PremiumStreamingOnly)
                {
                    // The date is formatted with the pattern H:mm MMM dd, yyyy, so the month
                    // abbreviation follows the current culture.
                    availabilityStr = "Available for premium streaming from " + streamStartDate.ToString("H:mm MMM dd, yyyy");
                }
                else
                {
                    availabilityStr = "Available from " + streamStartDate.ToString("H:mm MMM dd, yyyy");
                }
                // A track with a start date that is not stream-ready keeps its date text with "
                // [Not Ready]" appended.
                if (!track.StreamReady) { availabilityStr += " [Not Ready]"; }
            }
            datum.Add(tagManager.Audio.Availability, availabilityStr);

            // Quality tags are added only for a recognised quality; Unknown adds none.
            ETidalQuality quality = GetQuality(track.MediaMetadata);
            AppendQualityTags(datum, tagManager, quality);

            if (track.FavouritedAt.HasValue)
            {
                datum.AddFavouritedAtTag(track.FavouritedAt.Value);
            }

            // Track pins carry the track id directly, while album, artist and playlist pins carry
            // an encoded request path instead.
            var pinType = EPinType.Track;

            string pinUri = PinHelpers.BuildPinUriV2(kPinMode, pinType, track.Id.ToString(), tokenId);
            datum.Add(tagManager.Pins.Uri, pinUri);
            datum.Add(tagManager.Pins.Mode, kPinMode);
            datum.Add(tagManager.Pins.Type, pinType.ToTypeString());

            return datum;
        }

        /// <summary>
        /// Uses an empty artist id, which keeps the album's own type.
        /// </summary>
        public IMediaDatum CreateAlbum(IMediaDatum parentDatum, IAlbum album)
        {
            return CreateAlbum(parentDatum, album, string.Empty);
        }

        /// <summary>
        /// artistId names the artist being browsed. When it is set and differs from the album's own
        /// artist, the album is typed as a compilation.
        /// </summary>
        public IMediaDatum CreateAlbum(IMediaDatum parentDatum, IAlbum album, string artistId)
        {
            // The node id is the album id as text, which is also the key used for the pin's track
            // request below.
            MediaDatum datum = browseTreeSupport.CreateAlbum(parentDatum, $"{album.Id}");

            datum.Add(tagManager.Container.Title, album.Title);

            // Zero counts and durations are left off rather than tagged as 0.
            if (album.NumberOfTracks != 0)
            {
                datum.Add(tagManager.Audio.Tracks, album.NumberOfTracks.ToString());
            }
            if (album.Duration != 0)
            {
                datum.Add(tagManager.Audio.Duration, album.Duration.ToString());
            }
            if (album.NumberOfVolumes != 0)
            {
                datum.Add(tagManager.Audio.AlbumDiscs, album.NumberOfVolumes.ToString());
            }

            // A release date equal to DateTime.MinValue is treated like no date, so neither the
            // year nor the published tag is added.
            if (album.ReleaseDate.HasValue)
            {
                if (album.ReleaseDate.Value != DateTime.MinValue)
                {
                    datum.Add(tagManager.Audio.AlbumYear, album.ReleaseDate.Value.Year.ToString());
                    datum.AddPublishedDateTagDateTag(album.ReleaseDate.Value);
                }
            }

            string type = album.Type;

            // For example, browsing artist "7" with an album whose ArtistId is 9 sets the type to
            // "COMPILATION". An empty artistId, or a matching one, keeps album.Type.
            if (!string.IsNullOrEmpty(artistId))
            {
                if (artistId != album.ArtistId.ToString())
                {
                    type = "COMPILATION";
                }
            }

            if (!string.IsNullOrEmpty(album.Genre))
            {
                datum.Add(tagManager.Audio.AlbumGenre, album.Genre);
            }

            datum.Add(tagManager.Audio.Type, type);

            datum.Add(tagManager.Audio.AlbumTitle, album.Title);
            datum.Add(tagManager.Audio.AlbumArtistName, album.ArtistName);

            // The compare ignores case and outer spaces, so " Various Artists " also skips the
            // artist id tag.
            if (album.ArtistName.ToLowerInvariant().Trim() != "various artists")
            {
                datum.AddArtistIdTag(album.ArtistId.ToString());
            }

            // Container artwork holds three URIs in the order small, medium, large.
            datum.Add(tagManager.Container.Artwork, new MediaValue(new[] {
                                album.ArtworkUri(EArtworkResolution.kSmall),
                                album.ArtworkUri(EArtworkResolution.kMedium),
                                album.ArtworkUri(EArtworkResolution.kLarge) }, null, false));

            ETidalQuality quality = GetQuality(album.MediaMetadata);
            AppendQualityTags(datum, tagManager, quality);

            if (album.FavouritedAt.HasValue)
            {
                datum.AddFavouritedAtTag(album.FavouritedAt.Value);
            }

            var pinType = EPinType.Album;

            // The album pin stores the encoded URL of the album's track listing and asks for a
            // Track response, so the pin reopens as the album's tracks.
            var additionalParams = new Dictionary<string, string>();
            var path = PinHelpers.EncodeUrl(RestApi.BuildUrl(requestFactory.GetAlbumTracks(album.Id)));
            additionalParams.Add("path", path);
            additionalParams.Add("response", EPinResponseType.Track.ToResponseTypeString());

            string pinUri = PinHelpers.BuildPinUriV2(kPinMode, pinType, tokenId, additionalParams);
            datum.Add(tagManager.Pins.Uri, pinUri);
            datum.Add(tagManager.Pins.Mode, kPinMode);
            datum.Add(tagManager.Pins.Type, pinType.ToTypeString());

            return datum;
        }

        /// <summary>
        /// Builds an artist node whose pin reopens the artist's full album list. Artwork, favourite
        /// time and mix tags are added only when present.
        /// </summary>
        public IMediaDatum CreateArtist(IMediaDatum parentDatum, IArtist artist)
        {
            MediaDatum datum = browseTreeSupport.CreateArtist(parentDatum, $"{artist.Id}");

            datum.Add(tagManager.Container.Title, artist.Name);

            // The name is written both as the container title and as the artist tag.
            datum.Add(tagManager.Audio.Artist, artist.Name);

            if (artist.HasArtwork)
            {
                var artwork = new MediaValue(new[] { artist.ArtworkUri(EArtworkResolution.kSmall),
                                                  artist.ArtworkUri(EArtworkResolution.kMedium),
                                                  artist.ArtworkUri(EArtworkResolution.kLarge) }, null, false);
                datum.Add(tagManager.Container.Artwork, artwork);
            }

            if (artist.FavouritedAt.HasValue)
            {
                datum.AddFavouritedAtTag(artist.FavouritedAt.Value);
            }

            datum.AddBrowseIDTag(artist.Id.ToString());

            // A mix tag is added only when the artist has an artist mix.
            if (artist.Mixes?.ArtistMix != null)
            {
                datum.AddMixTag(artist.Mixes.ArtistMix);
            }

            var pinType = EPinType.Artist;

            // The pin path asks for every album type (ALL), and the response is read as
            // containers.
            var additionalParams = new Dictionary<string, string>();
            var path = PinHelpers.EncodeUrl(RestApi.BuildUrl(requestFactory.GetArtistAlbums(artist.Id, EAlbumTypeFilter.ALL)));
            additionalParams.Add("path", path);
            additionalParams.Add("response", EPinResponseType.Container.ToResponseTypeString());

            string pinUri = PinHelpers.BuildPinUriV2(kPinMode, pinType, tokenId, additionalParams);
            datum.Add(tagManager.Pins.Uri, pinUri);
            datum.Add(tagManager.Pins.Mode, kPinMode);
            datum.Add(tagManager.Pins.Type, pinType.ToTypeString());

            return datum;
        }

        /// <summary>
        /// Builds a playlist node keyed by Uuid, tagging its playlist type so that CreateTrack can
        /// number and offer removal for tracks placed under it.
        /// </summary>
        public IMediaDatum CreatePlaylist(IMediaDatum parentDatum, IPlaylist playlist)
        {
            MediaDatum datum = browseTreeSupport.CreatePlaylist(parentDatum, playlist.Uuid, null, true);

            if (playlist.NumberOfTracks != 0)
            {
                datum.Add(tagManager.Audio.Tracks, playlist.NumberOfTracks.ToString());
            }
            // Playlist duration goes to the Playlist.Duration tag, unlike albums, which use
            // Audio.Duration. Zero values are left off.
            if (playlist.Duration != 0)
            {
                datum.Add(tagManager.Playlist.Duration, playlist.Duration.ToString());
            }

            datum.Add(tagManager.Playlist.Title, playlist.Title);
            datum.Add(tagManager.Audio.Description, playlist.Description);
            // Only the "USER" type counts as the user's, so it gets track positions and removal. Every
            // other type is managed.
            datum.AddPlaylistTypeTag((playlist.Type == "USER") ? EPlaylistType.User : EPlaylistType.Managed);
            datum.AddBrowseIDTag(playlist.Uuid);
            // Playlists store only two artwork sizes, medium then large.
            if (playlist.HasArtwork)
            {
                datum.Add(tagManager.Container.Artwork, new MediaValue(new[] { playlist.ArtworkUri(EArtworkResolution.kMedium),
                                                                            playlist.ArtworkUri(EArtworkResolution.kLarge) }, null, false));
            }

            if (playlist.FavouritedAt.HasValue)
            {
                datum.AddFavouritedAtTag(playlist.FavouritedAt.Value);
            }

            // Created and LastUpdated become separate tags and are each added only when known.
            if (playlist.Created.HasValue)
            {
                datum.AddPlaylistCreatedAtTag(playlist.Created.Value);
            }

            if (playlist.LastUpdated.HasValue)
            {
                datum.AddPlaylistModifiedAtTag(playlist.LastUpdated.Value);
            }


            var pinType = EPinType.Playlist;

            var additionalParams = new Dictionary<string, string>();
            // The pin stores the playlist's track request by Uuid and is read back as tracks.
            var path = PinHelpers.EncodeUrl(RestApi.BuildUrl(requestFactory.GetPlaylistTracks(playlist.Uuid)));

            additionalParams.Add("path", path);
            additionalParams.Add("response", EPinResponseType.Track.ToResponseTypeString());

            string pinUri = PinHelpers.BuildPinUriV2(kPinMode, pinType, tokenId, additionalParams);
            datum.Add(tagManager.Pins.Uri, pinUri);
            datum.Add(tagManager.Pins.Mode, kPinMode);
            datum.Add(tagManager.Pins.Type, pinType.ToTypeString());

            return datum;
        }

        /// <summary>
        /// Builds a mix node with title, subtitle as artist, and three image URLs. Mixes get no pin
        /// here.
        /// </summary>
        public IMediaDatum CreateMix(IMediaDatum parentDatum, IMix mix)
        {
            MediaDatum datum = browseTreeSupport.CreateMix(parentDatum, mix.Id);

            datum.AddTitleTag(mix.Title);
            datum.AddArtistTag(mix.SubTitle, true);
            // Image URLs are taken in the order small, medium, large, the same order as the other
            // artwork tags.
            datum.AddContainerArtworkTag(new MediaValue(new[] { mix.Images.Small.Url,
                                                             mix.Images.Medium.Url,
                                                             mix.Images.Large.Url }, null, false));
            return datum;
        }

        /// <summary>
        /// Builds a generic browse container and tags it with title, optional artwork and an
        /// optional playlist type. It then lets ConfigureContainerPins decide whether the container
        /// is pinnable.
        /// </summary>
        public IMediaDatum CreateContainer(IMediaDatum parentDatum,
                                            string pathKey,
                                            string pathValue,
                                            string title,
                                            string artwork,
                                            ITag[] tags,
                                            bool pinnableRootDatum = false,
                                            Dictionary<string, string> additionalParams = null)
        {
            // Create the container
            MediaDatum datum = browseTreeSupport.CreateContainer(parentDatum, pathKey, pathValue, additionalParams, tags);

            // Unconditionally set metadata that will always be at least empty
            datum.Add(tagManager.Container.Title, title);

            // Empty or null artwork adds no artwork tag.
            if (!string.IsNullOrEmpty(artwork))
            {
                datum.Add(tagManager.Container.Artwork, artwork);
            }

            // Custom container types
            if (additionalParams?.ContainsKey("EPlaylistType") == true)
            {
                // Enum.Parse requires the "EPlaylistType" value to name an EPlaylistType member
                // exactly, matching case, or it throws. Children built by CreateTrack later read
                // this tag.
                var type = (EPlaylistType)Enum.Parse(typeof(EPlaylistType), additionalParams["EPlaylistType"]);
                datum.AddPlaylistTypeTag(type);
            }

            // Passes null for additionalParams; CreateFloatingContainer is the caller that
            // forwards them.
            ConfigureContainerPins(parentDatum, datum, pathValue, title, null, pinnableRootDatum);

            return datum;
        }

        /// <summary>
        /// Like CreateContainer, but the node comes from CreateFloatingContainer on the support
        /// object, and additionalParams are passed through to the pin logic. It takes no
        /// playlist-type handling.
        /// </summary>
        public IMediaDatum CreateFloatingContainer(IMediaDatum parentDatum, string pathKey,
            string pathValue, string title, string artwork,
            Dictionary<string, string> additionalParams,
            params ITag[] type)
        {
            MediaDatum datum = browseTreeSupport.CreateFloatingContainer(parentDatum, pathKey, pathValue, additionalParams, type);

            datum.AddContainerTitleTag(title);
            if (!string.IsNullOrEmpty(artwork))
            {
                datum.AddContainerArtworkTag(artwork);
            }

            ConfigureContainerPins(parentDatum, datum, pathValue, title, additionalParams);

            return datum;
        }


        /// <summary>
        /// Chooses the pin request for an artist sub-container from the "artistInfo" value. Only
        /// "albums", "EPs-and-singles" and "appears-on" add a query; "top-tracks" and any other
        /// value leave pinQuery empty, which means no pin. pathValue must parse as an unsigned
        /// artist id.
        /// </summary>
        private void ConfigureArtistPins(Dictionary<string, string> pinQuery, string pathValue, Dictionary<string, string> additionalParams)
        {
            if(additionalParams.ContainsKey("artistInfo"))
            {
                var artistInfo = additionalParams["artistInfo"];
                if (artistInfo == "top-tracks")
                {
                    // No pins supported for top tracks
                }
                else if (artistInfo == "albums")
                {
                    var request = requestFactory.GetArtistAlbums(uint.Parse(pathValue), EAlbumTypeFilter.ALBUMS);
                    AddPinQueryParameters(pinQuery, request, EPinResponseType.Container);
                }
                else if (artistInfo == "EPs-and-singles")
                {
                    var request = requestFactory.GetArtistAlbums(uint.Parse(pathValue), EAlbumTypeFilter.EPSANDSINGLES);
                    AddPinQueryParameters(pinQuery, request, EPinResponseType.Container);
                }
                else if (artistInfo == "appears-on")
                {
                    var request = requestFactory.GetArtistAlbums(uint.Parse(pathValue), EAlbumTypeFilter.COMPILATIONS);
                    AddPinQueryParameters(pinQuery, request, EPinResponseType.Container);
                }
            }
        }

        /// <summary>
        /// Fills a pin query from where the new container sits in the tree, then writes the pin
        /// tags only if the query is not empty. A container with no query gets no pin tags at all.
        /// </summary>
        private void ConfigureContainerPins(IMediaDatum parentDatum, MediaDatum mediaDatum,
            string pathValue, string title, Dictionary<string, string> additionalParams = null, bool pinnableRootDatum = false)
        {
            // A container with no parent gets no pin.
            if (parentDatum == null) { return; }

            var pinMode = EPinType.DynamicCollection;  // allow any pinned item containing this metadata child id to be resolved
            // Each branch below fills this with exactly one "path" and one "response" entry, or
            // leaves it empty.
            var pinQuery = new Dictionary<string, string>();

            // A container found under an artist takes the artist-specific pins, and root-based
            // pins are skipped.
            if (browseTreeSupport.Search(mediaDatum, "artist", false) != null)
            {
                ConfigureArtistPins(pinQuery, pathValue, additionalParams);
            }
            else
            {
                // Find root and level of parent
                string root = browseTreeSupport.Search(parentDatum, "root", false);
                string level1 = browseTreeSupport.Search(parentDatum, "level1", false);
                // The root value found from the parent must name an ETidalBrowseRoot member, or
                // Enum.Parse throws.
                ETidalBrowseRoot typeRoot = (ETidalBrowseRoot)Enum.Parse(typeof(ETidalBrowseRoot), root);

                switch (typeRoot)
                {
                    // Genre containers use the Uri pin type instead of DynamicCollection.
                    case ETidalBrowseRoot.genres:

                        // Override to use 1 pin mode
                        pinMode = EPinType.Uri;

                        // Mode 1
                        if (level1 == null)
                        {
                            // At the first genre level, pathValue is the genre key, and the pin
                            // reopens the root container for it as containers.
                            var path = PinHelpers.EncodeUrl(RestApi.BuildUrl(requestFactory.GetBrowseRootContainer(root, pathValue)));
                            pinQuery.Add("path", path);
                            pinQuery.Add("response", "Container");
                            break;
                        }

                        // Below the first level, pathValue must name an EDatumType.
                        var type = (EDatumType)Enum.Parse(typeof(EDatumType), pathValue);

                        // Mode 2
                        var pinRequest = requestFactory.GetBrowseRootTracks(root, level1);
                        // Tracks are the default. Album switches to an albums request read as
                        // containers, Playlist gives no pin, and any other type keeps tracks.
                        var pinResponseType = EPinResponseType.Track;

                        // Mode 3 (Playlists not used)
                        if (type == EDatumType.Album)
                        {
                            pinRequest = requestFactory.GetBrowseRootAlbums(root, level1);
                            pinResponseType = EPinResponseType.Container;
                        }
                        else if (type == EDatumType.Playlist)
                        {
                            // Leaving here keeps pinQuery empty, so playlist containers under
                            // genres are not pinnable.
                            break;
                        }

                        AddPinQueryParameters(pinQuery, pinRequest, pinResponseType);

                        break;
                    // Featured containers are pinnable only below the first level; there, Album,
                    // Artist and Track each map to their own request.
                    case ETidalBrowseRoot.featured:

                        pinMode = EPinType.DynamicCollection;

                        // Mode 1: Top level dynamic container has been added. Not pinnable.
                        if (level1 == null)
                        {
                            break;
                        }

                        // Mode 2: Second level container
                        var typeFeatured = (EDatumType)Enum.Parse(typeof(EDatumType), pathValue);
                        var pinRequestFeatured = requestFactory.GetBrowseRootTracks(root, level1);
                        var pinResponseTypeFeatured = EPinResponseType.Track;

                        if (typeFeatured == EDatumType.Album)
                        {
                            pinRequestFeatured = requestFactory.GetBrowseRootAlbums(root, level1);
                            pinResponseTypeFeatured = EPinResponseType.Container;
                        }
                        else if (typeFeatured == EDatumType.Playlist)
                        {
                            // Playlist containers under featured get no pin.
                            break;
                        }
                        else if (typeFeatured == EDatumType.Artist)
                        {
                            pinRequestFeatured = requestFactory.GetBrowseRootArtists(root, level1);
                            pinResponseTypeFeatured = EPinResponseType.Container;
                        }

                        AddPinQueryParameters(pinQuery, pinRequestFeatured, pinResponseTypeFeatured);

                        break;
                    // Rising is handled like genres below the first level but keeps the
                    // DynamicCollection pin type; only Album and Playlist are special here.
                    case ETidalBrowseRoot.rising:

                        pinMode = EPinType.DynamicCollection;

                        if (level1 == null)
                        {
                            // Mode 1: Top level dynamic container has been added. Not pinnable.
                            break;
                        }

                        // Mode 2: Second level container
                        var typeRising = (EDatumType)Enum.Parse(typeof(EDatumType), pathValue);
                        var pinRequestRising = requestFactory.GetBrowseRootTracks(root, level1);
                        var pinResponseTypeRising = EPinResponseType.Track;

                        // Mode 3 (Playlists not used)
                        if (typeRising == EDatumType.Album)
                        {
                            pinRequestRising = requestFactory.GetBrowseRootAlbums(root, level1);
                            pinResponseTypeRising = EPinResponseType.Container;
                        }
                        else if (typeRising == EDatumType.Playlist)
                        {
                            break;
                        }

                        AddPinQueryParameters(pinQuery, pinRequestRising, pinResponseTypeRising);

                        break;
                    // Favourites skips the level check, so pathValue itself must name an
                    // EDatumType. Each request is built for the user id read at this moment from
                    // userIdFunc.
                    case ETidalBrowseRoot.favourites:

                        pinMode = EPinType.DynamicCollection;

                        var typeFavourties = (EDatumType)Enum.Parse(typeof(EDatumType), pathValue);
                        var pinRequestFavourites = requestFactory.GetFavouriteTracks(userIdFunc());
                        var pinResponseTypeFavourites = EPinResponseType.Track;

                        if (typeFavourties == EDatumType.Album)
                        {
                            pinRequestFavourites = requestFactory.GetFavouriteAlbums(userIdFunc());
                            pinResponseTypeFavourites = EPinResponseType.Container;
                        }
                        else if (typeFavourties == EDatumType.Playlist)
                        {
                            break;
                        }
                        else if (typeFavourties == EDatumType.Artist)
                        {
                            pinRequestFavourites = requestFactory.GetFavouriteArtists(userIdFunc());
                            pinResponseTypeFavourites = EPinResponseType.Container;
                        }

                        AddPinQueryParameters(pinQuery, pinRequestFavourites, pinResponseTypeFavourites);

                        break;
                    // Fixed roots map straight to one browse-root request and keep the
                    // DynamicCollection type set at the start. For example, topAlbums asks for
                    // root "featured", path "top" and a Container response.
                    case ETidalBrowseRoot.newAlbums:
                        AddBrowseRootPinQuery(pinQuery, EPinResponseType.Container, "featured", "new");
                        break;
                    case ETidalBrowseRoot.newTracks:
                        AddBrowseRootPinQuery(pinQuery, EPinResponseType.Track, "featured", "new");
                        break;
                    case ETidalBrowseRoot.recommendedAlbums:
                        AddBrowseRootPinQuery(pinQuery, EPinResponseType.Container, "featured", "recommended");
                        break;
                    case ETidalBrowseRoot.recommendedTracks:
                        AddBrowseRootPinQuery(pinQuery, EPinResponseType.Track, "featured", "recommended");
                        break;
                    case ETidalBrowseRoot.topAlbums:
                        AddBrowseRootPinQuery(pinQuery, EPinResponseType.Container, "featured", "top");
                        break;
                    case ETidalBrowseRoot.topTracks:
                        AddBrowseRootPinQuery(pinQuery, EPinResponseType.Track, "featured", "top");
                        break;
                    case ETidalBrowseRoot.localAlbums:
                        AddBrowseRootPinQuery(pinQuery, EPinResponseType.Container, "featured", "local");
                        break;
                    case ETidalBrowseRoot.localTracks:
                        AddBrowseRootPinQuery(pinQuery, EPinResponseType.Track, "featured", "local");
                        break;
                    case ETidalBrowseRoot.risingAlbums:
                        AddBrowseRootPinQuery(pinQuery, EPinResponseType.Container, "rising", "new");
                        break;
                    case ETidalBrowseRoot.risingTracks:
                        AddBrowseRootPinQuery(pinQuery, EPinResponseType.Track, "rising", "new");
                        break;
                    // Any other root leaves the query empty, so no pin is written.
                    default:
                        break;
                }
            }

            if (pinQuery.Any())
            {
                // The pin title takes the parent's container title when one exists.
                string albumTitle = parentDatum?[tagManager.Container.Title]?.Value;

                // For example, parent title "Rock" and title "Albums" give "Tidal ~ Rock
                // (Albums)". With no parent title it is "Tidal ~ Albums".
                string pinTitle = (albumTitle == null)
                    ? $"Tidal ~ {title}"
                    : $"Tidal ~ {albumTitle} ({title})";

                // All four pin tags are added together, so a pinnable container always has mode,
                // type, URI and title.
                string pinUri = PinHelpers.BuildPinUriV2(kPinMode, pinMode, tokenId, pinQuery);

                mediaDatum.Add(tagManager.Pins.Mode, kPinMode);
                mediaDatum.Add(tagManager.Pins.Type, pinMode.ToTypeString());
                mediaDatum.Add(tagManager.Pins.Uri, pinUri);
                mediaDatum.Add(tagManager.Pins.Title, pinTitle);
            }
            
        }

        /// <summary>
        /// Stores the request's encoded URL as "path" and the response kind as "response".
        /// Dictionary.Add throws on a repeated key, so each query must get at most one such call.
        /// </summary>
        private static void AddPinQueryParameters(Dictionary<string, string> pinQuery, IRestRequest pinRequest, EPinResponseType pinResponseType)
        {
            var path = PinHelpers.EncodeUrl(RestApi.BuildUrl(pinRequest));
            pinQuery.Add("path", path);
            pinQuery.Add("response", pinResponseType.ToResponseTypeString());
        }

        /// <summary>
        /// Maps the response kind to the matching browse-root request for root and path, e.g. Track
        /// with "rising" and "new" asks for rising new tracks. It then stores the same two query
        /// entries as AddPinQueryParameters.
        /// </summary>
        private void AddBrowseRootPinQuery(Dictionary<string, string> pinQuery, EPinResponseType pinResponseType, string root, string path)
        {
            IRestRequest pinRequest = null;

            switch (pinResponseType)
            {
                case EPinResponseType.Container:
                    pinRequest = requestFactory.GetBrowseRootAlbums(root, path);
                    break;
                case EPinResponseType.Track:
                    pinRequest = requestFactory.GetBrowseRootTracks(root, path);
                    break;
                case EPinResponseType.Playlist:
                    pinRequest = requestFactory.GetBrowseRootPlaylists(root, path);
                    break;
                case EPinResponseType.Artist:
                    pinRequest = requestFactory.GetBrowseRootArtists(root, path);
                    break;
                default:
                    // A response kind without a browse-root request stops pin building with an
                    // exception.
                    throw new Exception("Unrecognised response type");
            }

            var requestPath = PinHelpers.EncodeUrl(RestApi.BuildUrl(pinRequest));

            pinQuery.Add("path", requestPath);
            pinQuery.Add("response", pinResponseType.ToResponseTypeString());
        }

        private static string CreateUri(uint id, string tokenId)
        {
            string uri = "tidal://track?";

            uri += "version=2&";
            uri += $"trackId={id}&";
            uri += $"token={tokenId}";

            return uri;
        }

        /// <summary>
        /// Coarse quality levels that AppendQualityTags turns into codec, weight, rate and depth
        /// tags.
        /// </summary>
        private enum ETidalQuality
        {
            Unknown,
            Lossy,
            Lossless,
            HiResFlac
        }

        /// <summary>
        /// Scans the metadata tags from last to first and returns at the first recognised one, so
        /// the last recognised tag in the array wins. For example, ["LOSSLESS", "HI_RES"] gives
        /// HiResFlac, while ["HI_RES", "LOSSLESS"] gives Lossless. Null metadata, null tags or no
        /// known tag give Unknown.
        /// </summary>
        private static ETidalQuality GetQuality(ITidalMediaMetadata metadata)
        {
            if (metadata?.Tags != null)
            {
                for (int i = metadata.Tags.Length - 1; i >= 0; i--)
                {
                    string tag = metadata.Tags[i];
                    if (tag == "HI_RES" || tag == "HIRES_LOSSLESS")
                    {
                        return ETidalQuality.HiResFlac;
                    }
                    if (tag == "LOSSLESS")
                    {
                        return ETidalQuality.Lossless;
                    }
                    if (tag == "LOW" || tag == "HIGH")
                    {
                        return ETidalQuality.Lossy;
                    }
                }
            }
            return ETidalQuality.Unknown;
        }

        /// <summary>
        /// Lossy adds only a codec tag. Both lossless levels add weight, sample rate and bit depth
        /// with fixed values, and Unknown adds nothing.
        /// </summary>
        private static void AppendQualityTags(MediaDatum datum, ITagManager tagManager, ETidalQuality quality)
        {
            switch (quality)
            {
                case ETidalQuality.Lossy:
                    datum.Add(tagManager.Audio.Codec, "MP3");
                    break;
                case ETidalQuality.Lossless:
                    datum.Add(tagManager.Audio.Weight, "LOSSLESS");
                    datum.Add(tagManager.Audio.Samplerate, "44.1kHz");
                    datum.Add(tagManager.Audio.Bitdepth, "16");
                    break;
                case ETidalQuality.HiResFlac:
                    datum.Add(tagManager.Audio.Weight, "LOSSLESS");
                    datum.Add(tagManager.Audio.Samplerate, "192kHz");
                    datum.Add(tagManager.Audio.Bitdepth, "24");
                    break;
            }
        }
    }
}
