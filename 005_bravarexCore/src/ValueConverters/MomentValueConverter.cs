/*
 * Renders how long ago a media item's last-modified tag was, as a localised relative phrase.
 * Convert reads the tag value, parses it as a date and passes it with the current local time to
 * FormatMoment. FormatMoment picks a phrase from bands of elapsed seconds, or of whole days for
 * longer spans. Each phrase is fetched from the text provider by key with an English fallback.
 * Phrases that carry a count are used as format strings and filled with the rounded-up amount.
 */
using System;
using System.Globalization;
using MvvmCross;
using MvvmCross.Converters;
using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters
{
    public class MomentValueConverter : MvxValueConverter<IMediaDatum, string> 
    {
        /// <summary>
        /// Resource keys for the phrases. The plural ones are passed to string.Format with the
        /// count as argument 0.
        /// </summary>
        private const string kSecondAgo = "moment_seconds_ago";
        private const string kMinuteAgo = "moment_a_minute_ago";
        private const string kMinutesAgo = "moment_minutes_ago";
        private const string kHourAgo = "moment_an_hour_ago";
        private const string kHoursAgo = "moment_hours_ago";
        private const string kDayAgo = "moment_a_day_ago";
        private const string kDaysAgo = "moment_days_ago";
        private const string kMonthAgo = "moment_a_month_ago";
        private const string kMonthsAgo = "moment_months_ago";
        private const string kYearAgo = "moment_a_year_ago";
        private const string kYearsAgo = "moment_years_ago";

        /// <summary>
        /// Initializes a new instance of the <see cref="MomentValueConverter"/> class.
        /// </summary>
        public MomentValueConverter() : this(null)
        {}

        /// <summary>
        /// Creates an instance of the <see cref="MomentValueConverter"/> class.
        /// </summary>
        /// <param name="tp">An <see cref="ILocalisedTextProvider"/> to be used.</param>
        public MomentValueConverter(ILocalisedTextProvider? tp)
        {
            // ReSharper disable once ConstantNullCoalescingCondition
            // If no ILocalisedTextProvider was provided attempt to resolve from IoC
            TextProvider = tp ?? Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();
        }

        protected override string? Convert(IMediaDatum? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Items with no Id, or with no last-modified tag, produce an empty string.
            if (null == value || null == value.Id)
            {
                return string.Empty;
            }

            TagManager tagManager = new TagManager();
            IMediaValue? mediaValue = value[tagManager.Playlist.LastModified];
            if (null != mediaValue)
            {
                // DateTime.Parse uses the current culture and throws if the tag value is not a
                // recognised date. The elapsed time is measured against local DateTime.Now.
                return FormatMoment(DateTime.Now, DateTime.Parse(mediaValue.Value)) ?? string.Empty;
            }

            return string.Empty;
        }

        private ILocalisedTextProvider TextProvider { get; }

        internal string? FormatMoment(DateTime aNow, DateTime aModified)
        {
            var duration = aNow - aModified;
            var days = (int)duration.TotalDays;
            var s = (int)duration.TotalSeconds;

            // Below 129600 seconds (36 hours) the band is chosen by seconds. Beyond that it is
            // chosen by whole days, truncated.
            if (s < 129600)
            {
                // A modified time in the future gives negative seconds and also lands in this
                // first band.
                if (s < 45)
                {
                    return TextProvider.Text(kSecondAgo, "seconds ago");
                }
                if (s < 90)
                {
                    return TextProvider.Text(kMinuteAgo, "a minute ago");
                }
                if (s < 2700)
                {
                    // 100 s gives Ceiling(1.67) = 2 minutes, and 2699 s gives 45.
                    return string.Format(TextProvider.Text(kMinutesAgo, "minutes ago"), Math.Ceiling(s / 60.0));
                }
                if (s < 5400)
                {
                    return TextProvider.Text(kHourAgo, "hour ago");
                }
                if (s < 79200)
                {
                    // 5400 s gives 2 hours, and 79199 s gives Ceiling(21.99) = 22.
                    return string.Format(TextProvider.Text(kHoursAgo, "hours ago"), Math.Ceiling(s / 3600.0));
                }
                if (s < 129600)
                {
                    return TextProvider.Text(kDayAgo, "day ago");
                }
            }
            // Reached only at 36 hours or more, so days is at least 1 here. 3 days gives "3".
            if (days < 25)
            {
                return string.Format(TextProvider.Text(kDaysAgo, "days ago"), days);
            }
            if (days < 45)
            {
                return TextProvider.Text(kMonthAgo, "a month ago");
            }
            if (days < 345)
            {
                // 100 days gives Ceiling(3.33) = 4 months.
                return string.Format(TextProvider.Text(kMonthsAgo, "months ago"), Math.Ceiling(days / 30.0));
            }
            if (days < 547)
            {
                return TextProvider.Text(kYearAgo, "a year ago");
            }
            // 600 days gives Ceiling(1.64) = 2 years.
            return string.Format(TextProvider.Text(kYearsAgo, "years ago"), Math.Ceiling(days / 365.0));
        }
    }
}
