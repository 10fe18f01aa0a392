/*
 * Favourites manager contract that exposes current favourite ids, checked per channel when
 * building items.
 */
using System;
using System.Collections.Generic;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.CalmRadio.MediaEndpoint
{
    internal interface ICalmRadioFavouritesManager : IFavouritesManager, IDisposable
    {
        IEnumerable<string> FavouriteIds { get; }
    }
}
