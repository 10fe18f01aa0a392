/*
 * Formats a uint as a dotted IPv4 string, taking the lowest byte first, or returns localised "Not
 * Connected" text for uint.MaxValue.
 */
using MvvmCross;
using CyreTro.Os.App;

namespace bravarex.Core.Support.Extensions
{
    public static class IPAddressFormatExtensions
    {
        public static string AsIPAddressString(this uint value, ILocalisedTextProvider textProvider = null)
        {
            if (textProvider == null)
            {
                textProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
            }
            if (value != uint.MaxValue)
            {
                // Each shift takes one byte, lowest first, so 0x0100A8C0 prints as 192.168.0.1.
                return string.Format("{0}.{1}.{2}.{3}", (value >> 0) & 0xff, (value >> 8) & 0xff, (value >> 16) & 0xff, (value >> 24) & 0xff);
            }
            return textProvider.Text("Extensions.IPAddressFormatExtensions.NotConnected", "Not Connected");
        }
    }
}
