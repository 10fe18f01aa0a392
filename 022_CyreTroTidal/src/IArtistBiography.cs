/*
 * Artist biography text, its source, a summary and a last-updated time, all settable.
 */
using System;
using Newtonsoft.Json;

namespace CyreTro.Tidal
{
    public interface IArtistBiography
    {
        string Text { get; set; }
        string Source { get; set; }
        string Summary { get; set; }
        DateTime LastUpdated { get; set; }
    }
}
