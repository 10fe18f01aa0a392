/*
 * Attaches pin data to a media datum. It needs a device id plus at least one of a radio id or an
 * item URL, builds a pin URI from those parameters, and stores the mode, type and URI under the
 * tag manager's pin tags.
 */
namespace Airable.MediaEndpoint
{
  using System.Collections.Generic;
  using CyreTro.Os.App;
  using CyreTro.Os.App.Pins;

  internal static class MediaDatumExtensions
  {
    public static void AddPinInformation(this MediaDatum datum, ITagManager tagManager,
      EPinType pinType, string pinMode, string itemUrl, string deviceId, string radioId = null)
    {
      var hasRadioId = !string.IsNullOrEmpty(radioId);
      var hasItemUrl = !string.IsNullOrEmpty(itemUrl);

      // Without a device id, or with neither a radio id nor a URL, the datum is left untouched and
      // no pin tags are added.
      if ((!hasRadioId && !hasItemUrl) || string.IsNullOrEmpty(deviceId))
      {
        return;
      }

      var pinParams = new Dictionary<string, string>
      {
        { "deviceId", deviceId },
      };

      if (hasRadioId)
      {
        pinParams.Add("radioId", radioId);
      }

      if (hasItemUrl)
      {
        pinParams.Add("url", itemUrl);
      }

      // The parameter set always has deviceId and holds one or both of radioId and url, depending
      // on which values are non-empty.
      var pinUri = PinHelpers.BuildPinUri(pinMode, pinType, pinParams);

      datum.Add(tagManager.Pins.Mode, pinMode, false);
      datum.Add(tagManager.Pins.Type, pinType.ToTypeString(), false);
      datum.Add(tagManager.Pins.Uri, pinUri, false);
    }
  }
}
