/*
 * Formats a duration given in seconds as m:ss, or as h:mm:ss once it reaches an hour.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace bravarex.Core.ValueConverters
{
    public class TimeInMinutesAndSecondsValueConverter : MvxValueConverter<uint, String>
    {
        protected override string? Convert(uint value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public static string? Convert(uint value)
        {
            var timespan = TimeSpan.FromSeconds(value);

            // TimeSpan.Hours is the hour part within a day. So 125 s gives "2:05", 3725 s gives
            // "1:02:05", and 90000 s (25 h) shows as "1:00:00".
            if (timespan.Hours > 0)
            {
                return string.Format("{0}:{1:D2}:{2:D2}", timespan.Hours, timespan.Minutes, timespan.Seconds);
            }

            return string.Format("{0}:{1:D2}", timespan.Minutes, timespan.Seconds);
        }
    }
}
