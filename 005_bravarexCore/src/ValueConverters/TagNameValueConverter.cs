using System;
using System.Globalization;
using MvvmCross;
using MvvmCross.Converters;
using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters
{
    /// <summary>
    /// Turns a tag into a localised label. It looks up "CyreTro.Os.App.Tags." plus the tag's full
    /// name, and falls back to the part after the last dot.
    /// </summary>
    public class TagNameValueConverter : MvxValueConverter<ITag, string> 
    {
        /// <summary>
        /// Creates a new instance of the <see cref="TagNameValueConverter"/> class.
        /// </summary>
        public TagNameValueConverter() : this(null)
        {}

        /// <summary>
        /// Creates a new instance of the <see cref="TagNameValueConverter"/> class.
        /// </summary>
        /// <param name="textProvider">An <see cref="ILocalisedTextProvider"/> that will used.</param>
        internal TagNameValueConverter(ILocalisedTextProvider? textProvider)
        {
            // ReSharper disable once ConstantNullCoalescingCondition
            // If no ILocalisedTextProvider has been provided then we default to resolving via IoC
            LocalisedTextProvider = textProvider ?? Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();
        }

        /// <summary>
        /// The provider is resolved before the null check, so IoC must be set up even when the tag
        /// is null and no provider is passed.
        /// </summary>
        public static string? Convert(ITag? value, ILocalisedTextProvider? textProvider = null)
        {
            var manager = textProvider ?? Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();

            if(null == value)
            {
                return string.Empty;
            }

            var tag = value.FullName;

            var resourceKeyPath = KeyPathTagLocalisation + tag;
            // A name with no dot gives LastIndexOf of -1, so the whole name becomes the fallback
            // label.
            var defaultLabel = tag.Substring(tag.LastIndexOf('.') + 1);
            // ReSharper disable once ConstantNullCoalescingCondition
            return manager?.Text(resourceKeyPath, defaultLabel) ?? string.Empty;
        }

        protected override string? Convert(ITag? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(value, LocalisedTextProvider);
        }

        /// <summary>
        /// The <see cref="ILocalisedTextProvider"/> used by the value converter.
        /// </summary>
        private ILocalisedTextProvider LocalisedTextProvider { get; }

        private const string KeyPathTagLocalisation = "CyreTro.Os.App.Tags.";   
    }
}
