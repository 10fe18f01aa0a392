/*
 * Builds an artwork URI for a requested width and height.
 */
using System;

namespace CyreTro.Tidal
{
    public interface IArtwork
    {
        string GetUri(UInt32 aWidth, UInt32 aHeight);
    }
}
