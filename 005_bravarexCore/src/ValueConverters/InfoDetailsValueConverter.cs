/*
 * Turns an object's audio format details into a quality label by delegating to
 * AudioQualityValueConverter.GetQualityString. The binding override and the static Convert share
 * this one path.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters
{
    public class InfoDetailsValueConverter : MvxValueConverter<IInfoDetails,string>
    {
        protected override string? Convert(IInfoDetails? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public static string? Convert(IInfoDetails? value)
        {
            // A null or disabled details object yields an empty string, and none of its fields are
            // read.
            if (null == value || false == value.Enabled)
            {
                return string.Empty;
            }

            var codecName = value!.CodecName;
            var sampleRate = value!.SampleRate;
            var bitDepth = value!.BitDepth;
            var bitRate = value!.BitRate;
            var lossless = value!.Lossless;

            // The callee takes bit rate before bit depth, so the arguments follow that order.
            return AudioQualityValueConverter.GetQualityString(codecName, sampleRate, bitRate, bitDepth);
        }
    }
}
