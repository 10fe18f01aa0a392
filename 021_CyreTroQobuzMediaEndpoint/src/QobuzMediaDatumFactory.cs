/*
 * Turns service items (tracks, albums, artists, playlists and browse folders) into browse-tree
 * media datums for a Qobuz endpoint, with tags and pins set on each. CreateDatumFromDynamicItem
 * copies a dynamic item's content into a model object and hands it to the matching Create method,
 * which builds the datum through the shared browse-tree support and then adds tags. Folders go
 * through CreateContainer or CreateFloatingContainer. Both call ConfigureContainerPins, which
 * picks a request from the folder's artist, root and level1 context and encodes it into a pin
 * query. The tag manager, request factory and pin mode are shared by all these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using CyreTro.Os.App.Support.Extensions;
using CyreTro.Os.App.Support.Types;


namespace CyreTro.Qobuz.MediaEndpoint
{
    /// <summary>
    /// Every datum is created by the injected browse-tree support and then decorated here, so
    /// changing tag names or pin shapes affects every browse path that uses this factory.
    /// </summary>
    public sealed class QobuzMediaDatumFactory
    {
        /// <summary>
        /// May be null, because the constructor defaults it. It is only used through the
        /// null-conditional call in the unrecognised-item branch.
        /// </summary>
        private readonly meldaTo.ILog log;
        /// <summary>
        /// Built by the constructor rather than injected. It supplies the album, artist, playlist,
        /// genre, favourite and purchase requests that are turned into pin paths.
        /// </summary>
        private readonly QobuzRequestFactory requestFactory;
        private readonly ITagManager tagManager;
        /// <summary>
        /// Held by the constructor and exposed through Support. Every Create method uses it to make
        /// the underlying datum before tags are added.
        /// </summary>
        private IBrowseTreeSupport browseTreeSupport;

        private const string kDynamicItemAlbumType = "albums";
        private const string kDynamicItemArtistType = "artists";
        private const string kDynamicItemTrackType = "tracks";
        private const string kDynamicItemPlaylistsType = "playlists";
        /// <summary>
        /// Passed as the mode to every BuildPinUri and AddPinTags call, so all pins made here share
        /// one mode string.
        /// </summary>
        internal const string kPinMode = "qobuz";
        /// <summary>
        /// A playlist whose owner id equals this value is tagged ExtPlaylist in CreatePlaylist. Any
        /// other owner, or a missing owner, gives User.
        /// </summary>
        private const uint kPlaylistOwnerIdQobuz = 263468;
        private static string kVersion = "2";

        /// <summary>
        /// Needs the tag manager for tag keys and parent lookups, and the browse support for
        /// creating datums. Neither is null-checked here, but both are dereferenced later.
        /// </summary>
        internal QobuzMediaDatumFactory(ITagManager tagManager, IBrowseTreeSupport browseTreeSupport, meldaTo.ILog log = null)
        {
            this.log = log;
            this.tagManager = tagManager;
            requestFactory = new QobuzRequestFactory();
            this.browseTreeSupport = browseTreeSupport;
        }

        public IBrowseTreeSupport Support
        {
            get
            {
                return browseTreeSupport;
            }
        }

        /// <summary>
        /// The switch on item.Type selects which model to fill from item.Content. Nullable content
        /// fields are collapsed to their type defaults, so a missing bit of data becomes 0 or false
        /// rather than null. For example, an absent Streamable makes the track neither streamable
        /// nor gated behind a URI on that basis.
        /// </summary>
        public IMediaDatum CreateDatumFromDynamicItem(IItem item)
        {
            IMediaDatum outValue = null;
            var content = item.Content;
            // A parentless placeholder container tagged with the audio Top tag. It is passed to
            // the Create methods as the parent, so parent-based fallbacks such as album title,
            // artwork and playlist type find only what this container holds.
            var container = browseTreeSupport.CreateContainer(null, string.Empty, string.Empty, new[] { tagManager.Audio.Top });

            switch (item.Type)
            {
                case kDynamicItemTrackType:
                    // Flags default to false here. CreateTrack then adds a URI only if
                    // AllowStreaming or Previewable ended up true.
                    var track = new Track
                    {
                        MaxBitDepth = content.MaximumBitDepth,
                        Copyright = content.Copyright,
                        Performers = content.Performers,
                        AudioInfo = content.AudioInfo,
                        Performer = content.Performer,
                        ArticleIds = content.ArticleIds,
                        Album = content.Album,
                        Work = content.Work,
                        Composer = content.Composer,
                        Isrc = content.Isrc,
                        Title = content.Title,
                        Version = content.Version,
                        Duration = content.Duration,
                        ParentalWarning = content.ParentalWarning,
                        TrackNumber = content.TrackNumber,
                        MaximumChannelCount = content.MaximumChannelCount ?? default(uint),
                        Id = content.Id,
                        MediaNumber = content.MediaNumber ?? default(uint),
                        MaxSamplingRate = content.MaximumSamplingRate ?? default(double),
                        FavouritedAt = content.FavouritedAt != null ? (ulong?)content.FavouritedAt : null,
                        AllowStreaming = content.Streamable ?? default(bool),
                        Previewable = content.Previewable ?? default(bool),
                        HiRes = content.Hires ?? default(bool),
                        StreamStartDate = content.StreamableAt ?? default(long)
                    };
                    outValue = CreateTrack(container, track);
                    break;
                case kDynamicItemAlbumType:
                    var album = new Album
                    {
                        MaximumBitDepth = content.MaximumBitDepth,
                        Copyright = content.Copyright,
                        Artist = new AlbumContributor
                        {
                            Id = content.Artist.Id,
                            Name = content.Artist.Name,
                            Picture = content.Artist.Picture,
                            Image = content.Artist.Image,
                            AlbumsCount = content.Artist.AlbumsCount,
                            Slug = content.Artist.Slug
                        },
                        ReleasedAt = content.ReleasedAt ?? default(long),
                        Title = content.Title,
                        Duration = content.Duration,
                        ParentalWarning = content.ParentalWarning,
                        Artists = content.Artists,
                        Popularity = content.Popularity ?? default(uint),
                        Genre = content.Genre,
                        Id = content.Id,
                        Slug = content.Slug,
                        Image = new AlbumImageSet
                        {
                            Back = content.Image.Back,
                            Small = content.Image.Small,
                            Large = content.Image.Large
                        },
                        ArticleIds = content.ArticleIds == null ? null : content.ArticleIds.ArticleIdsDictionary as Dictionary<string, long>,
                        Upc = content.Upc,
                        RecordLabel = content.Label,
                        QobuzId = content.QobuzId,
                        Version = content.Version,
                        Url = content.Url,
                        MaximumChannelCount = content.MaximumChannelCount ?? default(uint),
                        MaximumSamplingRate = content.MaximumSamplingRate ?? default(double),
                        ReleaseDateOriginal = content.ReleaseDateOriginal,
                        ReleaseDateDownload = content.ReleaseDateDownload,
                        ReleaseDateStream = content.ReleaseDateStream,
                        FavouritedAt = content.FavouritedAt != null ? (ulong?)content.FavouritedAt : null,
                        Purchasable = content.Purchasable ?? default(bool),
                        Streamable = content.Streamable ?? default(bool),
                        Previewable = content.Previewable ?? default(bool),
                        Sampleable = content.Sampleable ?? default(bool),
                        Downloadable = content.Downloadable ?? default(bool),
                        Displayable = content.Displayable ?? default(bool),
                        PurchasableAt = content.PurchasableAt ?? default(long),
                        StreamableAt = content.StreamableAt ?? default(long),
                        HiRes = content.Hires ?? default(bool),
                        HiresStreamable = content.HiresStreamable ?? default(bool),
                        ProductUrl = content.Url,
                        MediaCount = content.MediaCount
                    };
                    // Album content fields Artist and Image are read directly in this case, so
                    // they must be present in the item content.
                    outValue = CreateAlbum(container, album);
                    break;
                case kDynamicItemArtistType:
                    // Both AlbumsCount and AlbumsAsPrimaryArtistCount take the same content value.
                    // Image fields use null-conditional access, so an item without images gives an
                    // image set with all-null entries, which CreateArtwork then treats as no
                    // artwork.
                    var artist = new Artist
                    {
                        Id = content.Id,
                        AlbumsCount = content.AlbumsCount,
                        Slug = content.Slug,
                        Name = content.Name,
                        Image = new ArtistImageSet
                        {
                            Small = content.Image?.Small,
                            Medium = content.Image?.Medium,
                            Large = content.Image?.Large,
                            Extralarge = content.Image?.Extralarge,
                            Mega = content.Image?.Mega
                        },
                        Picture = content.Picture,
                        AlbumsAsPrimaryArtistCount = content.AlbumsCount,
                        FavouritedAt = content.FavouritedAt
                    };

                    outValue = CreateArtist(container, artist);
                    break;
                case kDynamicItemPlaylistsType:
                    // The playlist gets just one medium image and one genre. CreatePlaylist falls
                    // through to Images for artwork because the header and sized image lists stay
                    // unset.
                    var playlist = new Playlist
                    {
                        Images = new List<string> { content.Image.Medium },
                        Duration = content.Duration,
                        Genres = new List<IGenre> { content.Genre },
                        NumberOfTracks = (uint)content.TracksCount,
                        Name = content.Name,
                        Id = content.Id
                    };
                    outValue = CreatePlaylist(container, playlist);
                    break;
                default:
                    var text = $"Dynamic item type was not recognised. The item's type was {item.Type}.";
                    log?.Write(text);
                    // Unknown item types are logged when a log exists, and a bare album datum is
                    // still returned from the content id, so callers receive a non-null datum for
                    // any type.
                    outValue = browseTreeSupport.CreateAlbum(null, item.Content.Id);
                    break;
            }

            return outValue;
        }

        /// <summary>
        /// Convenience overload that always includes the track-number tag.
        /// </summary>
        public IMediaDatum CreateTrack(IMediaDatum parentDatum, ITrack track)
        {
            return CreateTrack(parentDatum, track, true);
        }

        /// <summary>
        /// Builds a track datum and then takes album title, album id, published date, artwork and
        /// playlist context from the parent datum when the track itself lacks them. The parent may
        /// be null, in which case those fallbacks add empty or no values.
        /// </summary>
        public IMediaDatum CreateTrack(IMediaDatum parentDatum, ITrack track, bool includeTrackNumber)
        {
            var mediaDatum = browseTreeSupport.CreateTrack(parentDatum, track.Id);

            // Appends the version in parentheses after trimming any surrounding brackets. Title
            // "Song" with Version "(Live)" or "Live" both give "Song (Live)". With an empty
            // version the title is used alone.
            string text = string.IsNullOrEmpty(track.Version) ? track.Title :
                                                                $"{track.Title} ({track.Version.Trim(new[] { '(', ')' })})";

            mediaDatum.AddTitleTag(text ?? string.Empty);
            mediaDatum.AddDurationTag(track.Duration.ToString());
            mediaDatum.AddCodecTag(string.Empty);
            mediaDatum.AddBitDepthtag(track.MaxBitDepth);
            mediaDatum.AddSampleRateTag(track.MaxSamplingRate);
            mediaDatum.AddIsrcTag(track.Isrc);
            // Copies album-artist information from the parent datum, so a track built under an
            // album container inherits that album's artist.
            mediaDatum.AddAlbumArtistFromParentDatum(parentDatum);
            mediaDatum.AddBrowseIDTag(track.Id);

            // The artist id tag is split on the way in via shouldSplit, and it is only added when
            // a performer id is present.
            if (track?.Performer?.Id != null)
            {
                mediaDatum.AddArtistIdTag(
                    track?.Performer?.Id.ToString(),
                    shouldSplit: true);
            }

            // A named performer wins. Otherwise the artist name is extracted from the free-text
            // Performers string, but only when that string contains the MainArtist role.
            if (track?.Performer?.Name != null)
            {
                mediaDatum.AddArtistTag(track?.Performer.Name);
            }
            else if (track?.Performers != null && track.Performers.Contains("MainArtist"))
            {
                const string mainArtistString = "MainArtist";
                var artistString = track.Performers;
                // Everything before the first MainArtist occurrence is kept. The name is the piece
                // after the last " - " in that prefix, cut at its first comma. For "Composer -
                // Jane Doe, MainArtist, Performer" the prefix is "Composer - Jane Doe, ", which
                // yields "Jane Doe".
                int mainArtistIndex = artistString.IndexOf(mainArtistString);
                string substring = artistString.Substring(0, mainArtistIndex);
                // Text up to the last " - " is skipped, and three is added so the name starts after the
                // separator. With no separator the scan starts at index zero.
                int indexOfRoles = substring.LastIndexOf(" - ");
                int startIndex = indexOfRoles != -1 ? indexOfRoles + 3 : 0;
                string substring2 = substring.Substring(startIndex, mainArtistIndex - startIndex);
                int indexOfComma = substring2.IndexOf(',');
                string mainArtist = substring2.Substring(0, indexOfComma);

                mediaDatum.AddArtistTag(mainArtist);
            }

            if (!string.IsNullOrEmpty(track?.Composer?.Name))
            {
                mediaDatum.AddComposerTag(track.Composer.Name);
            }

            // Album title and id prefer the track's own album and fall back to the parent's
            // container title and id tags. Both end as an empty string when neither source has a
            // value.
            var albumTitle = track.Album?.Title ?? parentDatum?[tagManager.Container.Title]?.Value;
            mediaDatum.AddTrackAlbumNameTags(albumTitle ?? string.Empty);

            var albumId = track.Album?.Id ?? parentDatum?[tagManager.Container.Id]?.Value;
            mediaDatum.AddAlbumId(albumId ?? string.Empty);

            // The original release date of the track's album takes precedence. Otherwise the
            // parent's published tag is parsed, and the date is omitted if it is missing or cannot
            // be parsed as a DateTimeOffset.
            if (track.Album?.ReleaseDateOriginal != null)
            {
                mediaDatum.AddPublishedDateTagDateTag(track.Album.ReleaseDateOriginal.Value);
            }
            else
            {
                if (DateTimeOffset.TryParse(parentDatum?[tagManager.Audio.Published]?.Value, out DateTimeOffset publishedDateTime))
                {
                    mediaDatum.AddPublishedDateTagDateTag(publishedDateTime);
                }
            }

            // Only playable tracks get a URI. One that can stream or preview has a URI, and a
            // preview-only track is additionally marked with the preview tag below.
            if (track.AllowStreaming || track.Previewable)
            {
                mediaDatum.AddUriTag(CreateUri("track", kVersion, track.Id));
            }

            if (track.Previewable && !track.AllowStreaming)
            {
                mediaDatum.AddPreviewTag();
            }

            IAlbumImageSet artworkImageSet = null;
            if (track.Album?.Image != null)
            {
                artworkImageSet = track.Album.Image;
                
            }
            // The album image set is tried first. CreateArtwork returns an empty-string value when
            // no non-empty image exists, and in that case the parent container's artwork values
            // are copied instead, if the parent has any.
            var artwork = CreateArtwork(artworkImageSet);
            if (artwork.Value != string.Empty)
            {
                mediaDatum.AddTrackArtworkTag(artwork);
            }
            else if (parentDatum?[tagManager.Container.Artwork] != null)
            {
                mediaDatum.AddTrackArtworkTag(new MediaValue(parentDatum[tagManager.Container.Artwork].Values));
            }

            // The overload lets callers omit the track number, for example when the position
            // inside a parent is not an album track number.
            if (includeTrackNumber)
            {
                mediaDatum.AddTrackNumberTag(track.TrackNumber.ToString());
            }

            // The Hi-Res tag is set when either the purchased or the catalogue Hi-Res flag is
            // true.
            if (track.HiResPurchased || track.HiRes)
            {
                mediaDatum.AddResTag("Hi-Res");
            }

            if (track.PurchasedAt != null)
            {
                mediaDatum.AddPurchasedAtTag((ulong)track.PurchasedAt.Value);
            }

            if (track.FavouritedAt != null)
            {
                mediaDatum.AddFavouritedAtTag((ulong)track.FavouritedAt.Value);
            }

            mediaDatum.AddPlaylistAddToSupport();

            // Playlist context comes only from the parent's playlist-type tag. If it parses to an
            // EPlaylistType, the playlist track id is added for any type, and remove-from-playlist
            // support is added only for User playlists, keyed by the parent's browse id.
            if (parentDatum?[tagManager.Playlist.PlaylistType] != null)
            {
                if (Enum.TryParse(parentDatum[tagManager.Playlist.PlaylistType]?.Value, out EPlaylistType playlistType))
                {
                    if (playlistType == EPlaylistType.User)
                    {
                        mediaDatum.AddPlaylistRemoveFromSupport(parentDatum[tagManager.Browse.Id]?.Value);
                    }
                    mediaDatum.AddPlaylistTrackID(track.PlaylistTrackID);
                }
            }
            // The track pin carries the track id directly. Album, artist and playlist pins instead
            // carry an encoded request path and a response type.
            var pinType = EPinType.TrackInvocation;
            var pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, track.Id);
            mediaDatum.AddPinTags(pinType, kPinMode, pinUri);
            return mediaDatum;
        }

        /// <summary>
        /// Builds an album container. Count, duration, genre, description, label, dates and artist
        /// tags are only added when present or non-zero, so absent data leaves the tag out rather
        /// than writing zero or blank values.
        /// </summary>
        public IMediaDatum CreateAlbum(IMediaDatum parentDatum, IAlbum album)
        {
            var container = browseTreeSupport.CreateAlbum(parentDatum, album.Id);
            
            container.AddContainerTitleTag(album.Title);
            container.AddContainerIdTag(album.Id ?? string.Empty);
            if (album.NumberOfTracks != 0)
            {
                container.AddTrackCountTag(album.NumberOfTracks);
            }
            if (album.Duration != 0)
            {
                container.AddDurationTag(album.Duration.ToString());
            }
            if (!string.IsNullOrEmpty(album.Genre?.Name))
            {
                container.AddAlbumGenreTag(album.Genre.Name);
            }
            // Description is checked after trimming, so a whitespace-only description is skipped,
            // but a non-blank one is stored untrimmed.
            if (!string.IsNullOrEmpty(album.Description?.Trim()))
            {
                container.AddDescriptionTag(album.Description);
            }
            if (album.RecordLabel != null)
            {
                container.AddRecordLabelTags(album.RecordLabel.Name, album.RecordLabel.Id);
            }
            if (album.FavouritedAt != null)
            {
                container.AddFavouritedAtTag((ulong)album.FavouritedAt);
            }
            if (album.PurchasedAt != null)
            {
                container.AddPurchasedAtTag((ulong)album.PurchasedAt);
            }
            if (album.ReleaseDateOriginal != null)
            {
                container.AddPublishedDateTagDateTag((DateTimeOffset)album.ReleaseDateOriginal);
            }
            container.AddAlbumTitleTag(album.Title);

            // The artist name tag is always written when an artist exists. The artist id is
            // withheld when the name, lower-cased and trimmed, is "various artists", so such
            // albums do not link to a single artist.
            if (album.Artist != null)
            {
                container.AddAlbumArtistNameTag(album.Artist.Name);
                string name = album.Artist?.Name?.ToLowerInvariant().Trim();
                if (!string.IsNullOrEmpty(album.Artist?.Id) && name != "various artists")
                {
                    container.AddArtistIdTag(album.Artist.Id, shouldSplit: true);
                }
            }

            IAlbumImageSet imageSet = null;
            if (album.Image != null)
            {
                imageSet = album.Image;
            }
            // Artwork goes on only when at least one non-empty image URL exists in the album image
            // set.
            var artwork = CreateArtwork(imageSet);
            if (artwork.Value != string.Empty)
            {
                container.AddContainerArtworkTag(artwork);
            }

            container.AddBitDepthtag(album.MaximumBitDepth);
            container.AddSampleRateTag(album.MaximumSamplingRate);
            container.AddSampleRateTag(album.MaximumSamplingRate);

            if (album.HiResPurchased || album.HiRes)
            {
                container.AddResTag("Hi-Res");
            }
            
            // Invoking the album pin fetches the album's tracks from the encoded request URL and
            // reads the response as a track playlist.
            var pinType = EPinType.PlaylistInvocation;
            var serviceUrl = PinHelpers.EncodeUrl(RestApi.BuildUrl(requestFactory.GetAlbumTracks(album.Id)));
            var pinQuery = new Dictionary<string, string>
            {
                {"path", serviceUrl },
                {"response", EPinResponseType.TracksToPlaylist.ToResponseTypeString() }
            };
            var pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, pinQuery);
            container.AddPinTags(pinType, kPinMode, pinUri);
            return container;
        }
        /// <summary>
        /// Builds an artist container whose pin lists the artist's albums. The artist id must parse
        /// as an unsigned integer because the album request is built from uint.Parse, so a
        /// non-numeric id throws a FormatException.
        /// </summary>
        public IMediaDatum CreateArtist(IMediaDatum parentDatum, IArtist artist)
        {            
            var container = browseTreeSupport.CreateArtist(parentDatum, artist.Id);            
            container.AddBrowseIDTag(artist.Id);
            container.AddContainerTitleTag(artist.Name);
            container.AddArtistTag(artist.Name);
            IArtistImageSet imageSet = null;
            if (artist.Image != null)
            {
                imageSet = artist.Image;
            }
            // With no image set, or only null or empty image URLs, no artwork tag is added.
            var artwork = CreateArtwork(imageSet);
            if (artwork.Value != string.Empty)
            {
                container.AddContainerArtworkTag(artwork);
            }
            if(artist.FavouritedAt != null)
            {
                container.AddFavouritedAtTag((ulong)artist.FavouritedAt);
            }

            // Biography summary and content are added independently, so either can appear without
            // the other.
            if (artist?.Biography?.Summary != null)
            {
               container.AddArtistBiographySummaryTag(artist.Biography.Summary);
            }

            if (artist?.Biography?.Content != null)
            {
                container.AddArtistBiographyContentTag(artist.Biography.Content);
            }

            var pinType = EPinType.AlbumsInvocation;
            var serviceUrl = PinHelpers.EncodeUrl(RestApi.BuildUrl(requestFactory.GetArtistAlbums(uint.Parse(artist.Id))));
            var pinQuery = new Dictionary<string, string>
            {
                {"path", serviceUrl },
                {"response", EPinResponseType.ArtistAlbums.ToResponseTypeString() }
            };
            var pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, pinQuery);
            container.AddPinTags(pinType, kPinMode, pinUri);
            return container;
        }
        /// <summary>
        /// Builds a playlist container. The playlist type is decided by owner id, and artwork is a
        /// single image picked by a fixed order of preference.
        /// </summary>
        public IMediaDatum CreatePlaylist(IMediaDatum parentDatum, IPlaylist playlist)
        {
            // The playlist id is converted to a string for the datum key, and the same id is used
            // again for the browse id tag and the tracks request.
            var container = browseTreeSupport.CreatePlaylist(parentDatum, playlist.Id.ToString(), null, true);
            if (playlist.NumberOfTracks != 0)
            {
                container.AddTrackCountTag(playlist.NumberOfTracks);
            }
            if (playlist.Duration != 0)
            {
                container.AddPlaylistDurationTag(playlist.Duration);
            }
            container.AddPlaylistTitleTag(playlist.Name ?? string.Empty);

            // Description, created and modified tags are written unconditionally, with a null
            // description stored as an empty string.
            container.AddDescriptionTag(playlist.Description ?? string.Empty);
            container.AddPlaylistCreatedAtTag(playlist.CreatedAt);
            container.AddPlaylistModifiedAtTag(playlist.UpdatedAt);
            container.AddPlaylistTypeTag(playlist.PlaylistOwner?.Id == kPlaylistOwnerIdQobuz ? EPlaylistType.ExtPlaylist : EPlaylistType.User);
            container.AddBrowseIDTag(playlist.Id);
            // Only the first URL of the first non-empty list is used, in this order: header
            // images, then 300 images, then 150 images, then generic images. If all four are empty
            // or null, no artwork tag is added.
            var values = new List<string>();
            if (playlist.PlaylistHeaderImages != null && playlist.PlaylistHeaderImages.Any())
            {
                values.Add(playlist.PlaylistHeaderImages[0]);
            }
            else if (playlist.Images300 != null && playlist.Images300.Count() > 0)
            {
                values.Add(playlist.Images300[0]);
            }
            else if (playlist.Images150 != null && playlist.Images150.Count() > 0)
            {
                values.Add(playlist.Images150[0]);
            }
            else if (playlist.Images != null && playlist.Images.Count() > 0)
            {
                values.Add(playlist.Images[0]);
            }
            if (values.Count() > 0)
            {
                container.AddContainerArtworkTag(new MediaValue(values));
            }

            // The playlist pin fetches the playlist's tracks and uses the same TracksToPlaylist
            // response type as the album pin.
            var pinType = EPinType.TracksToPlaylist;
            var serviceUrl = PinHelpers.EncodeUrl(RestApi.BuildUrl(requestFactory.GetPlaylistTracks(playlist.Id.ToString())));
            var pinQuery = new Dictionary<string, string>
            {
                {"path", serviceUrl },
                {"response", EPinResponseType.TracksToPlaylist.ToResponseTypeString() }
            };
            var pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, pinQuery);
            container.AddPinTags(pinType, kPinMode, pinUri);
            return container;
        }
        /// <summary>
        /// Creates a browse folder from a path key and value. It adds the title, optional artwork
        /// and an optional playlist type, and then lets ConfigureContainerPins decide whether the
        /// folder gets a pin. level1 may be supplied to skip looking it up from the parent.
        /// </summary>
        public IMediaDatum CreateContainer(IMediaDatum parentDatum
                                           , string pathKey
                                           , string pathValue
                                           , string title
                                           , string artwork
                                           , ITag[] type
                                           , string level1 = null
                                           , Dictionary<string, string> additionalParams = null)
        {
            var container = browseTreeSupport.CreateContainer(parentDatum, pathKey, pathValue, additionalParams, type);
            container.AddContainerTitleTag(title);

            if(!string.IsNullOrEmpty(artwork))
            {
                container.AddContainerArtworkTag(artwork);
            }

            // An EPlaylistType entry in the extra parameters must name an enum member, because
            // Enum.Parse throws ArgumentException for any other text.
            if (additionalParams?.ContainsKey(nameof(EPlaylistType)) == true)
            {
                var playlistType = (EPlaylistType)Enum.Parse(typeof(EPlaylistType), additionalParams[nameof(EPlaylistType)]);
                container.AddPlaylistTypeTag(playlistType);
            }

            // Pins are configured last, after the container's own tags exist, since the artist
            // check searches the new container itself.
            ConfigureContainerPins(parentDatum, container, pathValue, title, type, level1, additionalParams);
            return container;
        }

        /// <summary>
        /// Same as CreateContainer but built as a floating container. It has no playlist-type
        /// handling, and level1 is always null, so the pin configuration looks level1 up from the
        /// parent.
        /// </summary>
        public IMediaDatum CreateFloatingContainer(IMediaDatum parentDatum
                                                   , string pathKey
                                                   , string pathValue
                                                   , string title
                                                   , string artwork
                                                   , Dictionary<string, string> addtionalParams
                                                   , ITag[] type)
        {
            var container = browseTreeSupport.CreateFloatingContainer(parentDatum, pathKey, pathValue, addtionalParams, type);
            container.AddContainerTitleTag(title);

            if (!string.IsNullOrEmpty(artwork))
            {
                container.AddContainerArtworkTag(artwork);
            }

            ConfigureContainerPins(parentDatum, container, pathValue, title, type, null, addtionalParams);

            return container;
        }

        /// <summary>
        /// Fills a pin query and adds a pin titled from the parent and folder title. The pin type
        /// here is always DynamicInvocation, and nothing is added when the chosen branch leaves the
        /// query empty.
        /// </summary>
        private void ConfigureContainerPins(IMediaDatum parentDatum
                                            , MediaDatum mediaDatum
                                            , string pathValue
                                            , string title
                                            , ITag[] type
                                            , string level1
                                            , Dictionary<string, string> addtionalParams = null)
        {
            var pinQuery = new Dictionary<string, string>();
            var pinType = EPinType.DynamicInvocation;
            // The artist check runs on the new datum rather than the parent. Any folder within an
            // artist branch is routed to artist handling, whatever its root.
            if (browseTreeSupport.Search(mediaDatum, "artist", false) != null)
            {
                // Artist folders reach this with the extra parameters. Via CreateContainer those
                // are null unless the caller passes them, and ConfigureArtistPins then adds no
                // request.
                ConfigureArtistPins(pinQuery, pathValue, type, addtionalParams);
            }
            else
            {
                // Non-artist folders need a parent to find their root and level1. Without a
                // parent, or without a level1 value, the method returns and no pin is added.
                if (null == parentDatum)
                {
                    return;
                }

                var root = browseTreeSupport.Search(parentDatum, "root", false);
                if (level1 == null)
                {
                    level1 = browseTreeSupport.Search(parentDatum, "level1", false);
                }
                if (level1 == null)
                {
                    return;
                }
              
                // The root found on the parent must name an EQobuzBrowseRoot member. Enum.Parse
                // throws for other text, and a parsed value with no case here throws
                // ArgumentException.
                switch ((EQobuzBrowseRoot)Enum.Parse(typeof(EQobuzBrowseRoot), root))
                {
                    case EQobuzBrowseRoot.featured:
                        ConfigureFeaturedPins(pinQuery, pathValue, type);
                        break;
                    case EQobuzBrowseRoot.genres:
                        ConfigureGenrePins(pinQuery, pathValue, level1, type);
                        break;
                    case EQobuzBrowseRoot.myQobuz:
                        ConfigureMyQobuzPins(pinQuery, level1, pathValue);
                        break;
                    default:
                        throw new ArgumentException("Unrecognised Qobuz browse root");
                }
            }

            // Each branch above adds at most one path/response pair, so AddPinQueryParameters
            // never sees a duplicate key in one query.
            AddContainerPinTitle(parentDatum, mediaDatum, title, pinType, pinQuery);
        }

        /// <summary>
        /// Adds the pin only when a request was added. The parent's container title, if present,
        /// becomes the main part and the folder title goes in parentheses, for example "Qobuz ~
        /// Genres (Jazz)". Without a parent title the result is "Qobuz ~ Jazz".
        /// </summary>
        private void AddContainerPinTitle(IMediaDatum parentDatum
                                          , MediaDatum mediaDatum
                                          , string title
                                          , EPinType pinType
                                          , Dictionary<string, string> pinQuery)
        {
            if (pinQuery.Any())
            {
                // This reads the parent's title tag, and the branches that reach here with a
                // non-empty query have a parent datum.
                var parentTitle = parentDatum[tagManager.Container.Title]?.Value;
                var pinTitle = parentTitle == null ? $"Qobuz ~ {title.FirstCharToUpper()}" :
                                                     $"Qobuz ~ {parentTitle.FirstCharToUpper()} ({title.FirstCharToUpper()})";
                mediaDatum.AddPinTags(pinType, kPinMode, PinHelpers.BuildPinUri(kPinMode, pinType, pinQuery), pinTitle);
            }
        }

        /// <summary>
        /// Only the "albums" artist-info value produces a request. For "top-tracks", "appears-on",
        /// any other value, or missing parameters, the query stays empty and no pin is added.
        /// </summary>
        private void ConfigureArtistPins(Dictionary<string, string> pinQuery
                                         , string pathValue
                                         , ITag[] type
                                         , Dictionary<string, string> addtionalParams)
        {
            if (addtionalParams?.ContainsKey("artistInfo") == true)
            {
                var artistInfo = addtionalParams["artistInfo"];
                switch (artistInfo)
                {
                    case "top-tracks":
                        break;
                    case "albums":
                        // In this branch the folder's path value is the artist id, so it must be
                        // numeric for uint.Parse.
                        var albumRequest = requestFactory.GetArtistAlbums(uint.Parse(pathValue));
                        AddPinQueryParameters(pinQuery, albumRequest, EPinResponseType.ArtistAlbums);
                        break;
                    case "appears-on":
                        break;
                }
            }
        }

        /// <summary>
        /// Four featured list keys map straight to a featured-albums request named by the path
        /// value. Editor picks get a request only when the folder's type tags include the album
        /// tag.
        /// </summary>
        private void ConfigureFeaturedPins(Dictionary<string, string> pinQuery, string pathValue, ITag[] type)
        {
          
            switch (pathValue)
            {
                case "new-releases-full":
                case "most-streamed":
                case "best-sellers":
                case "press-awards":
                    var featuredReleaseRequest = requestFactory.GetFeaturedAlbums(pathValue);
                    AddPinQueryParameters(pinQuery, featuredReleaseRequest, EPinResponseType.ArtistAlbums);
                    break;
                case "editor-picks":
                    if (type.Contains(tagManager.Audio.Album))
                    {
                        var editorPicksRequest = requestFactory.GetFeaturedAlbums(pathValue);
                        var responseType = EPinResponseType.ArtistAlbums;
                        AddPinQueryParameters(pinQuery, editorPicksRequest, responseType);
                    }
                    break;
                default:
                    Do.Assert(false, "Invalid level1 key...");
                    break;
            }
         
        }

        /// <summary>
        /// The genre argument is the level1 value found for the folder. The order of checks
        /// matters: the new-release, playlists and press-award path values are matched before the
        /// artist test, so a playlists folder never gets an artist request even when its type tags
        /// include the artists tag.
        /// </summary>
        private void ConfigureGenrePins(Dictionary<string, string> pinQuery
                                           , string pathValue
                                           , string genre
                                           , ITag[] type)
        {
            if (type == null || type.Count() == 0)
            {
                Do.Assert(false, "Must have a type tag");
            }

            // The response type stays ArtistAlbums unless the artists branch switches it. It is
            // ignored when no request was chosen.
            IRestRequest request = null;
            var responseType = EPinResponseType.ArtistAlbums;

            if (pathValue == "new-releases-full")
            {
                request = requestFactory.GetNewReleasesByGenre(genre);
            }
            else if (pathValue == kDynamicItemPlaylistsType)
            {
                //Do nothing over here
            }
            else if (pathValue == "press-awards")
            {
                request = requestFactory.GetPressAwardsByGenre(genre);
            }
            else if (type.Contains(tagManager.Browse.Artists) || pathValue == EDatumType.Artist.ToString())
            {
                // The artists branch is taken when the type tags include the browse artists tag,
                // or when the path value equals the Artist member name of EDatumType.
                request = requestFactory.GetFeaturedArtistsByGenre(genre);
                responseType = EPinResponseType.Artists;
            }
            else if (pathValue == "top-albums")
            {
                request = requestFactory.GetTopAlbumsByGenre(genre);
            }
            else
            {
                Do.Assert(false, "Invalid type tag");
            }

            // The playlists path and unmatched paths leave the request null, and the query is then
            // left empty.
            if (request != null)
            {
                AddPinQueryParameters(pinQuery, request, responseType);
            }
        }

        /// <summary>
        /// Dispatches on level1 under the myQobuz root. Favourites and purchases build requests,
        /// while playlist folders add nothing, so they get no pin.
        /// </summary>
        private void ConfigureMyQobuzPins(Dictionary<string, string> pinQuery, string level1, string pathValue)
        {

            switch (level1)
            {
                case "favourites":
                    ConfigureFavouritePins(pinQuery, pathValue);
                    break;
                case "purchased":
                    ConfigurePurchasedPins(pinQuery, pathValue);
                    break;
                case "playlist":
                    break;
                default:
                    Do.Assert(false, "Invalid level2 myQobuz key");
                    break;
            }
        }

        /// <summary>
        /// Album and Track favourite folders get favourite-album and favourite-track requests.
        /// Artist, and any other path value, leaves the query empty.
        /// </summary>
        private void ConfigureFavouritePins(Dictionary<string, string> pinQuery, string pathValue)
        {
            switch (pathValue)
            {
                case "Album":
                    var albumRequest = requestFactory.GetFavouriteAlbums();
                    AddPinQueryParameters(pinQuery, albumRequest, EPinResponseType.ArtistAlbums);
                    break;
                case "Artist":
                    break;
                case "Track":
                    var trackRequest = requestFactory.GetFavouriteTracks();
                    AddPinQueryParameters(pinQuery, trackRequest, EPinResponseType.TracksToPlaylist);
                    break;
            }
        }

        /// <summary>
        /// Every purchased folder uses the same user-purchases request. Only the response type
        /// differs: ArtistAlbums for the "Album" path and TracksToPlaylist for any other path
        /// value.
        /// </summary>
        private void ConfigurePurchasedPins(Dictionary<string, string> pinQuery, string pathValue)
        {
            var isAlbumPath = pathValue == "Album";
            var purchasesRequest = requestFactory.GetUserPurchases();
            var responseType = isAlbumPath ? EPinResponseType.ArtistAlbums : EPinResponseType.TracksToPlaylist;
            AddPinQueryParameters(pinQuery, purchasesRequest, responseType);
        }

        /// <summary>
        /// Encodes the request's built URL as the path entry and adds the response type string.
        /// Dictionary.Add throws on an existing key, so this must be called at most once per query.
        /// </summary>
        private static void AddPinQueryParameters(Dictionary<string, string> pinQuery
                                                  , IRestRequest pinRequest
                                                  , EPinResponseType pinResponseType)
        {
            var pinPath = PinHelpers.EncodeUrl(RestApi.BuildUrl(pinRequest));
            pinQuery.Add("path", pinPath);
            pinQuery.Add("response", pinResponseType.ToResponseTypeString());
        }

        /// <summary>
        /// The type and id are inserted unescaped, and the query key is trackId whatever the type
        /// argument is.
        /// </summary>
        private string CreateUri(string type, string version, string id)
        {
            return $"qobuz://{type}?version={version}&trackId={id}";
        }

        /// <summary>
        /// Collects the non-null, non-empty image URLs of the set. Callers treat a returned value
        /// equal to an empty string as meaning no artwork, which is what a null set or a set
        /// without usable URLs produces.
        /// </summary>
        private MediaValue CreateArtwork(IImageSet imageSet)
        {
            var artwork = imageSet?.Images.Where(img => !string.IsNullOrEmpty(img));
            // Count() enumerates the filtered sequence, and the MediaValue constructor receives
            // the lazy sequence itself rather than a materialised list.
            if (artwork != null && artwork.Count() > 0)
            {
                return new MediaValue(artwork);
            }
            return new MediaValue(string.Empty);
        }
    }
}
