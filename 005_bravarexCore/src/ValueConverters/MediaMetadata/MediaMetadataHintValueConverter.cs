/*
 * Maps media metadata to a streaming-service hint logo. The first source check that matches picks
 * a service id, which StreamingServiceHelpers.GetHintLogoForServiceId turns into the logo.
 */
using MvvmCross.Converters;

using CyreTro.Os.App;

using StreamingService;

using bravarex.Core.Support.Extensions;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataHintValueConverter : MvxValueConverter<IMediaMetadata, string>
{
    #region Overrides
    protected override string Convert(IMediaMetadata value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return Convert(value);
    }
    #endregion Overrides

    public static string Convert(IMediaMetadata value)
    {
        // Null metadata gives null, whereas metadata from no recognised service gives an empty
        // string.
        if (value == null) return null;

        // The checks below run in a fixed order, so an item that matches several sources takes the
        // id of the earliest check.
        string serviceId = null;

        // Obtain streaming service logo from metadata, if any present
        if (value.IsFromTidal()) serviceId = "tidalhifi.com";
        else if (value.IsFromQobuz()) serviceId = "qobuz.com";
        else if (value.IsFromCalmRadio()) serviceId = "calmradio.com";
        else if (value.IsFromTuneIn()) serviceId = "tunein.com";
        else if (value.IsFromDeezer()) serviceId = "deezer.com";
        else if (value.IsFromAirableRadio()) serviceId = "airable.radio";
        else if (value.IsSpotify()) serviceId = "spotify.connect";

        if (serviceId == null) return string.Empty;

        return StreamingServiceHelpers.GetHintLogoForServiceId(serviceId);
    }
}
