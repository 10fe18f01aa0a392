/*
 * Builds a subtitle for a media item from its metadata tags, taking the first source present in a
 * fixed order: radio slogan, podcast description, availability time, playlist track count with
 * duration, then an artist-like field chosen by context. With the item-type option on, a localised
 * type label and a bullet are prefixed to the chosen text. The binding entry reads that option
 * from a bool parameter and hands off to the static Convert, which can also be called directly.
 */
using MvvmCross;
using MvvmCross.Converters;
using CyreTro.Os.App;
using System;
using System.Globalization;
using System.Linq;
using bravarex.Core.Search.ViewModels.Helpers;
using bravarex.Core.Support.Extensions;

namespace bravarex.Core.ValueConverters.MediaMetadata
{
    public class MediaMetadataSubtitleValueConverter : MvxValueConverter<IMediaMetadata, string>
    {
        private readonly ITagManager tm;

        public MediaMetadataSubtitleValueConverter()
            : this(false, null)
        {

        }

        public MediaMetadataSubtitleValueConverter(bool isQueueAlbumHeader, ITagManager tagManager)
        {
            IsQueueAlbumHeader = isQueueAlbumHeader;
            // The instance is passed to the static Convert on each binding call, so that path does
            // not build a TagManager per call.
            tm = tagManager ?? new TagManager();
        }

        public bool IsQueueAlbumHeader
        {
            get;
            set;
        }

        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed bool switches the type label on; any other parameter, null included,
            // leaves it off.
            if (parameter is bool)
            {
                bool displayItemType = (bool)parameter;
                return Convert(value, IsQueueAlbumHeader, displayItemType, tm);
            }

            return Convert(value, IsQueueAlbumHeader, false, tm);
        }

        public static string Convert(IMediaMetadata mediaMetadata, bool isQueueAlbumHeader, bool displayItemType = false, ITagManager tagManager = null, ILocalisedTextProvider textProvider = null)
        {
            if (mediaMetadata == null) return string.Empty;

            // Without a provider argument one is resolved from the IoC container on every call,
            // even when nothing ends up localised.
            var textProviderToUse = textProvider ?? Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
            var tm = tagManager ?? new TagManager();
            var datumString = string.Empty;
            var mediaType = string.Empty;

            if (mediaMetadata is IMediaDatum datum && displayItemType)
            {
                if (datum.IsTrack())
                {
                    // Tracks take their label from the track tag's key rather than from their
                    // first type tag.
                    datumString = textProviderToUse.Text(SearchLocalisationHelper.TagIDToLocalisationKeyDictionary[tm.Audio.Track.Id], null);
                }
                else
                {
                    // Other datums use their first type tag; First throws on an empty Type, and a
                    // tag with no mapped key leaves the label empty.
                    var tag = datum.Type.First();

                    if (SearchLocalisationHelper.TagIDToLocalisationKeyDictionary.ContainsKey(tag.Id))
                    {
                        datumString = textProviderToUse.Text(SearchLocalisationHelper.TagIDToLocalisationKeyDictionary[tag.Id], null);
                    }
                }

                // mediaType keeps the bare label for the returns below that show only the type,
                // while datumString carries it with the separator, so label L becomes "L • ".
                if (!string.IsNullOrEmpty(datumString))
                {
                    mediaType = datumString;
                    datumString = datumString + " • ";
                }
            }

            // A podcast description is used only when both the description and podcast tags are
            // present.
            if (mediaMetadata[tm.Radio.Slogan] != null)
            {
                return datumString + mediaMetadata[tm.Radio.Slogan].Value;
            }
            else if (mediaMetadata[tm.Audio.Description] != null && mediaMetadata[tm.Audio.Podcast] != null)
            {
                return datumString + mediaMetadata[tm.Audio.Description].Value;
            } 
            else if (mediaMetadata[tm.Audio.Availability] != null)
            {
                var converter = new MomentValueConverter();

                // Availability is read as DateTime ticks and shown relative to now; if it does not
                // parse, nothing is returned here and the playlist and artist checks below still
                // run.
                if (long.TryParse(mediaMetadata[tm.Audio.Availability].Value, out long ticks))
                {
                    var date = new DateTime(ticks);
                    return datumString + converter.FormatMoment(DateTime.Now, date);
                }
            }

            // Playlists show the track count tag and the localised tracks word, so 12 gives "12"
            // and that word, with the duration after a comma when the duration converter returns
            // text.
            if (mediaMetadata[tm.Playlist.Tracks] != null)
            {
                var tracks = textProviderToUse.Text("Browse.TrackList.Tracks", "Tracks");
                var subtitle = mediaMetadata[tm.Playlist.Tracks].Value + " " + tracks;

                var durationSubtitle = MediaMetadataPlaylistDurationConverter.Convert(mediaMetadata, tm);

                if (!string.IsNullOrEmpty(durationSubtitle))
                {
                    return datumString + subtitle + ", " + durationSubtitle;
                }

                return datumString + subtitle;
            }

            IMediaValue mediaValue = null;

            if (isQueueAlbumHeader)
            {
                // Queue album headers prefer the album artist over the track artist, then the
                // composer.
                mediaValue = mediaMetadata[tm.Audio.AlbumArtistName] ?? mediaMetadata[tm.Audio.Artist] ?? mediaMetadata[tm.Audio.Composer];
            }
            else
            {
                // Check here to see if this is a Curated Playlist as we want to display the 
                // description as the artist line for better UX.
                if (mediaMetadata is IMediaDatum dat && dat.IsTidalMix())
                {
                    mediaValue = mediaMetadata[tm.Audio.Description] ?? mediaMetadata[tm.Audio.Artist];
                }
                else
                {
                    // Otherwise the first present of artist, album artist, composer, track and
                    // description is used.
                    mediaValue = mediaMetadata[tm.Audio.Artist] ?? mediaMetadata[tm.Audio.AlbumArtistName] ?? mediaMetadata[tm.Audio.Composer] ?? mediaMetadata[tm.Audio.Track] ?? mediaMetadata[tm.Audio.Description];
                }
            }

            // With no candidate only the bare type label is returned, which is empty unless the
            // item-type option produced one.
            if (mediaValue == null) return mediaType;

            // Avoid double printing the Artist/Title information for Artist views
            if (mediaMetadata is IMediaDatum mediaDatum && mediaDatum.IsArtist() && MediaMetadataTitleValueConverter.Convert(mediaMetadata, tm) == mediaValue.Value)
                return mediaType;

            // Multi-valued tags are joined, so two artists A and B give "A, B"; the artist-view
            // check above compared Value only.
            return datumString + string.Join(", ", mediaValue.Values);
        }
    }
}
