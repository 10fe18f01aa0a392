/*
 * Fills a list row view with a media datum's title, subtitle, artwork, track number and quality
 * text. Each part is looked up by a fixed id and skipped when the layout lacks it, so one method
 * serves several row layouts. The text comes from the media metadata converters, and each optional
 * label is set to Gone when its text is empty. Artwork appears as a single image, as a thumbnail
 * grid, or not at all. The choice depends on the requested artwork visibility and on what the
 * converters report for the datum.
 */
using Android.Widget;
using Android.Views;
using bravarex.Controls;
using bravarex.Core.Support.Extensions;
using bravarex.Core.ValueConverters.MediaMetadata;
using bravarex.Extensions;
using CyreTro.Os.App;

namespace bravarex.Browse
{
    static class DatumItemBinding
    {
        /// <summary>
        /// .NET custom date format with full weekday and month names, a two-digit day and a
        /// four-digit year. It is used only for podcast episode published dates.
        /// </summary>
        private const string kPublishedDateFormat = "dddd, MMMM dd yyyy";

        public static void Bind(View view, ITagManager tagManager, IMediaDatum datum, bool isPodcastEpisode, EArtworkVisibility artworkVisibility, bool showTrackNumbers)
        {
            if (view == null) return;

            var title = MediaMetadataTitleValueConverter.Convert(datum, tagManager);
            var titleLabel = view.FindViewById<TextView>(Resource.Id.DatumItemTitle);

            // The title id is tried first as a TextView and then as a Button. Nothing is set if
            // neither is found.
            if (titleLabel != null)
            {
                titleLabel.Text = title;
            }
            else
            {
                var titleButton = view.FindViewById<Button>(Resource.Id.DatumItemTitle);

                if (titleButton != null)
                {
                    titleButton.Text = title;
                }
            }

            var subtitleLabel = view.FindViewById<TextView>(Resource.Id.DatumItemSubtitle);

            if (subtitleLabel != null)
            {
                // Podcast episodes show their published date in place of the usual subtitle.
                var subtitle = isPodcastEpisode
                    ? MediaMetadataPublishedConverter.Convert(datum, kPublishedDateFormat, tagManager)
                    : MediaMetadataSubtitleValueConverter.Convert(datum, false, false, tagManager);

                subtitleLabel.Text = subtitle;
                subtitleLabel.Visibility = string.IsNullOrEmpty(subtitle)
                    ? ViewStates.Gone
                    : ViewStates.Visible;
            }

            var artwork = view.FindViewById<ImageView>(Resource.Id.DatumItemArtwork);
            var artworkGrid = view.FindViewById<ItemImageGrid>(Resource.Id.DatumItemImageGrid);

            var artworkPath = MediaMetadataArtworkValueConverter.Convert(datum, EDesiredArtworkQuality.Default, true, tagManager);
            var forceThumbnails = !MediaMetadataArtworkThumbnailsShouldHideValueConverter.Convert(datum);
            // hasPath is true when thumbnails are forced, or when the artwork path is non-empty
            // and is not "res:Artwork.Default". For example, a datum whose only artwork is that
            // default resource, with thumbnails not forced, counts as having no path.
            var hasPath = forceThumbnails || (!string.IsNullOrEmpty(artworkPath) && artworkPath != "res:Artwork.Default");
            // AlwaysShow shows artwork whatever the data, and ShowIfPresent needs hasPath. Any
            // other value hides it. For example, ShowIfPresent with an empty path and no forced
            // thumbnails leads to the first branch below.
            var showDatumArtwork = (artworkVisibility == EArtworkVisibility.AlwaysShow
                                                    || (artworkVisibility == EArtworkVisibility.ShowIfPresent && hasPath));

            if (!showDatumArtwork)
            {
                if (artwork != null) artwork.Visibility = ViewStates.Gone;
                if (artworkGrid != null) artworkGrid.Visibility = ViewStates.Gone;
            }
            else if (forceThumbnails)
            {
                if (artwork != null)
                {
                    // Invisible keeps the single image's layout space while the grid shows.
                    // Resetting it to the placeholder stops a reused row from showing a previous
                    // datum's picture.
                    artwork.Visibility = ViewStates.Invisible;
                    artwork.SetNewImagePath(string.Empty, false, Resource.Drawable.ui_icon_defaultalbum_24dp, Resource.Drawable.ui_icon_defaultalbum_24dp);
                }

                if (artworkGrid != null)
                {
                    artworkGrid.Visibility = ViewStates.Visible;
                    artworkGrid.Datum = datum;
                }
            }
            else
            {
                if (artwork != null)
                {
                    artwork.Visibility = ViewStates.Visible;
                    // Artists get the artist placeholder and everything else gets the album
                    // placeholder. The same drawable is passed for both fallback arguments.
                    var defaultArtworkResourceId = datum.IsArtist()
                        ? Resource.Drawable.ui_artist_24dp
                        : Resource.Drawable.ui_icon_defaultalbum_24dp;
                    artwork.SetNewImagePath(artworkPath, false, defaultArtworkResourceId, defaultArtworkResourceId);
                }

                if (artworkGrid != null)
                {
                    artworkGrid.Visibility = ViewStates.Gone;
                    // Clearing the grid's datum leaves no earlier datum attached to a hidden grid.
                    artworkGrid.Datum = null;
                }
            }

            var trackNumberLabel = view.FindViewById<TextView>(Resource.Id.DatumItemTrackNo);

            if (trackNumberLabel != null)
            {
                // When showTrackNumbers is false, the label is hidden no matter what the datum
                // holds.
                if (showTrackNumbers)
                {
                    var trackNumber = MediaMetadataTrackNumberValueConverter.Convert(datum, tagManager);

                    trackNumberLabel.Text = MediaMetadataTrackNumberValueConverter.Convert(datum, tagManager);
                    trackNumberLabel.Visibility = !string.IsNullOrEmpty(trackNumber)
                        ? ViewStates.Visible
                        : ViewStates.Gone;
                }
                else
                {
                    trackNumberLabel.Visibility = ViewStates.Gone;
                }
            }

            var qualityLabel = view.FindViewById<TextView>(Resource.Id.DatumItemQuality);

            if (qualityLabel != null)
            {
                // The label shows only when the converter returns non-empty quality text.
                var quality = MediaMetadataQualityTextValueConvertner.Convert(datum, tagManager);

                var showQuality = !string.IsNullOrEmpty(quality);

                qualityLabel.Text = quality;
                qualityLabel.Visibility = (showQuality)
                    ? ViewStates.Visible
                    : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Only AlwaysShow and ShowIfPresent are tested in Bind, so Hide and any other value both
        /// hide the artwork.
        /// </summary>
        public enum EArtworkVisibility
        {
            AlwaysShow,
            ShowIfPresent,
            Hide
        }
    }
}
