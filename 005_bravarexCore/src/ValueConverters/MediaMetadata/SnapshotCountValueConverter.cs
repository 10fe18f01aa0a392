/*
 * Formats an item count with a localised word, counting episodes for a radio show and tracks for
 * anything else. The datum must arrive as the binding parameter or as the argument to
 * ConvertUnboxed; without it an ArgumentException is thrown.
 */
using MvvmCross;
using MvvmCross.Converters;
using CyreTro.Os.App;
using System;
using System.Globalization;
using System.Linq;

namespace bravarex.Core.ValueConverters.MediaMetadata
{
    public class SnapshotCountValueConverter : MvxValueConverter<int, string>
    {
        private static readonly ITagManager tm = new TagManager();

        protected override string Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is IMediaDatum datum)
            {
                return ConvertInternal(value, datum);
            }

            throw GetMissingDatumException();
        }

        public string ConvertUnboxed(int snapshotCount, IMediaDatum datum)
        {
            if (datum != null)
            {
                return ConvertInternal(snapshotCount, datum);
            }

            throw GetMissingDatumException();
        }

        private ArgumentException GetMissingDatumException()
        {
            return new ArgumentException($"Parameter of type {typeof(IMediaDatum)}) must be supplied.");
        }

        private string ConvertInternal(int snapshotCount, IMediaDatum datum)
        {
            // Only the first type tag decides, and First throws if the datum has no type tags.
            var setting = datum.Type.First() == tm.Radio.Show ? "Episodes" : "Tracks";
            var tracks = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text($"Browse.TrackList.{setting}", setting);
            // A tracks tag on the datum wins over the snapshot count: count 40 with a tag of 50
            // shows 50 and the word. With no tag, a count of 0 gives an empty string.
            var size = datum[tm.Audio.Tracks];

            var countString = snapshotCount != 0 ? $"{snapshotCount} {tracks}" : string.Empty;

            if (size != null)
            {
                return string.Format($"{size.Value} {tracks}");
            }

            return countString;
        }
    }
}
