/*
 * Formats a playlist's total duration tag, given in seconds, as a clock-style string for display.
 * The binding path uses the tag manager fixed at construction.
 */
using System;
using System.Globalization;

using MvvmCross.Converters;

using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataPlaylistDurationConverter
    : MvxValueConverter<IMediaMetadata, string>
{
    private readonly ITagManager tm;

    #region Constructors
    public MediaMetadataPlaylistDurationConverter()
        : this(null)
    {
    }

    public MediaMetadataPlaylistDurationConverter(ITagManager tagManager)
    {
        this.tm = tagManager ?? new TagManager();
    }
    #endregion

    #region Overrides
    protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value, this.tm);
    }
    #endregion Overrides

    public static string Convert(IMediaMetadata mediaMetadata, ITagManager tagManager = null)
    {
        if (mediaMetadata == null) return string.Empty;

        var tm = tagManager ?? new TagManager();

        var playlistDurationString = string.Empty;

        // The duration shows only when the playlist tracks tag is also present; otherwise the
        // result stays empty.
        if (mediaMetadata[tm.Playlist.Tracks] != null &&
            mediaMetadata[tm.Playlist.Duration] != null)
        {
            double duration;
            // A failed parse leaves duration at 0, which the next check treats as nothing to show,
            // the same as zero or negative values.
            double.TryParse(mediaMetadata[tm.Playlist.Duration].Value, out duration);
            if (duration > 0)
            {
                TimeSpan playlistDuration = TimeSpan.FromSeconds(duration);
                // Hours appear only from one hour upward, so 3725 seconds gives "1:02:05". Because
                // TotalHours is used, hours keep growing past 24, so 90000 seconds gives
                // "25:00:00".
                if (playlistDuration.TotalHours >= 1)
                {
                    playlistDurationString = string.Format(
                        "{0}:{1:D2}:{2:D2}",
                        (int)playlistDuration.TotalHours,
                        playlistDuration.Minutes,
                        playlistDuration.Seconds);
                }
                else
                {
                    // Under an hour the minutes are not padded and fractions of a second are
                    // dropped, so 245.6 seconds gives "4:05".
                    playlistDurationString = string.Format(
                        "{0}:{1:D2}",
                        playlistDuration.Minutes,
                        playlistDuration.Seconds);
                }
            }
        }
        return playlistDurationString;
    }
}
