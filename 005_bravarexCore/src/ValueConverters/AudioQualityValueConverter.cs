/*
 * Builds a one-line audio quality label from a codec name, sample rate, bit depth and bit rate.
 * Each rate is scaled up to the larger unit once it reaches 1000 of the smaller one.
 */
using System;

namespace bravarex.Core.ValueConverters
{
    static class AudioQualityValueConverter
    {
        public static string? GetQualityString(string? codecName, double sampleRate, uint bitRate, uint bitDepth)
        {
            // Returns empty only when every input is empty or zero; any single non-zero value
            // still produces a label.
            if (string.IsNullOrEmpty(codecName) && sampleRate == 0 && bitDepth == 0 && bitRate == 0)
            {
                return string.Empty;
            }

            // Sample rate is in Hz. 44100 becomes 44.1 kHz unrounded, while 2822400 becomes 2822.4
            // kHz and then rounds to 2.8 MHz.
            var sampleRateValue = (double) sampleRate / 1000d;
            var sampleRateUnits = "kHz";
            if (sampleRateValue >= 1000)
            {
                sampleRateValue = Math.Round(sampleRateValue / 1000d, 1);
                sampleRateUnits = "MHz";
            }

            // Bit rate is in bits per second. 320000 gives 320 kbps, and 1411200 gives 1.4 Mbps.
            var bitRateValue = (double)bitRate / 1000;
            var bitRateUnits = "kbps";
            if (bitRateValue >= 1000)
            {
                bitRateValue = Math.Round(bitRateValue / 1000, 1);
                bitRateUnits = "Mbps";
            }

            // The sample rate is always printed, even when 0. Bit depth and bit rate are appended
            // only when non-zero, so FLAC at 44100, 1411200 and 16 gives "FLAC 44.1 kHz/16 bit 1.4
            // Mbps".
            string result = $"{codecName} {sampleRateValue} {sampleRateUnits}";
            if (bitDepth > 0)
            {
                result += $"/{bitDepth} bit";
            }

            if (bitRate > 0)
            {
                result += $" {bitRateValue} {bitRateUnits}";
            }

            return result;
        }

    }
}
