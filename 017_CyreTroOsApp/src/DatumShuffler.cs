/*
 * Shuffles media datums by ordering them on random keys drawn from one shared Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    public class DatumShuffler : IDatumShuffler
    {
        Random rnd = new Random();
        #region IDatumShuffler Members

        public IEnumerable<IMediaDatum> ShuffleDatums(IEnumerable<IMediaDatum> datumsToShuffle)
        {
            // OrderBy is deferred, so each enumeration of the result draws new keys and can give a
            // different order.
            return datumsToShuffle.OrderBy(item => rnd.Next()); 
        }

        #endregion
    }
}
