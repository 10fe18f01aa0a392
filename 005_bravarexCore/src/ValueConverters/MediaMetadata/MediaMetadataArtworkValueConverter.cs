using System.Linq;

using MvvmCross.Converters;

using CyreTro.Os.App;

using bravarex.Core.Support.Extensions;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataArtworkValueConverter
    : MvxValueConverter<IMediaMetadata, string>
{
    private const string kFolderAssetName = "res:Special.Folder";
    private readonly ITagManager tm;
    private readonly bool isTrackCellImage;

    #region Constructors
    public MediaMetadataArtworkValueConverter()
        : this(null, false)
    {
    }

    public MediaMetadataArtworkValueConverter(ITagManager tagManager, bool isTrackCell)
    {
        this.tm = tagManager ?? new TagManager();
        this.isTrackCellImage = isTrackCell;
    }

    /// <summary>
    /// This constructor leaves tm null; the static Convert then creates a TagManager on each call.
    /// </summary>
    public MediaMetadataArtworkValueConverter(bool isTrackCell)
    {
        this.isTrackCellImage = isTrackCell;
    }
    #endregion

    #region Overrides
    protected override string Convert(IMediaMetadata value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return Convert(value, (EDesiredArtworkQuality?)parameter, this.isTrackCellImage, this.tm);
    }
    #endregion Overrides

    public static string Convert(IMediaMetadata mediaMetadata, EDesiredArtworkQuality? desiredQuality, bool isTrackCellImage, ITagManager tagManager = null)
    {
        if (mediaMetadata == null) return null;

        // BestAvailable skips the tag lookup entirely, including the Qobuz offset and the default
        // icons below.
        if (desiredQuality == EDesiredArtworkQuality.BestAvailable)
        {
            return mediaMetadata.GetHighResArtworkUri();
        }

        var tm = tagManager ?? new TagManager();

        // Tag lookup order is audio artwork, then container artwork, then playlist thumbnails; the
        // first present tag wins.
        var artworkValue = mediaMetadata[tm.Audio.Artwork] ?? mediaMetadata[tm.Container.Artwork] ?? mediaMetadata[tm.Playlist.ArtworkThumbnails];
        var startIdx = 0;

        // Skip/override first Qobuz (sub)genre image.
        // First image name is inconsistent (ie may be a gif).
        // Avoid wasting network data downloading something we need to override.
        if (mediaMetadata.IsFromQobuz())
        {
            // For Qobuz items, index 1 is used instead of 0, so a two-image tag returns the second
            // image.
            startIdx++;
        }

        if (artworkValue != null)
        {
            // Track cells always take the tag's single Value, ignoring the Qobuz offset.
            // Otherwise, if the offset is past the end (a Qobuz tag with one image), this also
            // falls back to Value.
            if (!isTrackCellImage && artworkValue.Values.Count() > startIdx)
            {
                return artworkValue.Values.ToList()[startIdx];
            }
            return artworkValue.Value;
        }

        // Use special folder icon for playlist folder items that do not have an album art.
        if (mediaMetadata is IMediaDatum datum
            && datum.IsPlaylistFolderContainer())
        {
            return kFolderAssetName;
        }
        // Icon for Artist
        else if ((mediaMetadata as IMediaDatum)?.IsArtist() == true)
        {
            return "res:ArtistImage.Default";
        }
        else
        {
            // Icon for tracks/albums - either local tracks or no album art found
            return "res:Artwork.Default";
        }
    }
}
