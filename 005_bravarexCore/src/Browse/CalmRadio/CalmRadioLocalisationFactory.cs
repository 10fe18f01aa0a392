/*
 * Returns a new, empty Calm Radio localisation, without reading the given strings or text
 * provider.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Browse.CalmRadio
{
    static class CalmRadioLocalisationFactory
    {
        public static CyreTro.CalmRadio.MediaEndpoint.Localisation Create(string[] localisation, ILocalisedTextProvider textProvider)
        {
            return new CyreTro.CalmRadio.MediaEndpoint.Localisation();
        }
    }
}
