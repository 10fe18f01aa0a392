/*
 * Declares the playback operations: play now, next, later and shuffle, each offered for a single
 * datum, a sequence of datums or a watchable snapshot, plus play from here. CanPlay and
 * ShouldPlayOnBrowse are boolean checks on one datum. The controller itself is disposable.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace bravarex.Core.Common
{

    public interface IPlaybackController : IDisposable
    {
        bool CanPlay(IMediaDatum datum);

        bool ShouldPlayOnBrowse(IMediaDatum datum);

        void PlayNow(IMediaDatum datum);

        void PlayNow(IEnumerable<IMediaDatum> datums);

        void PlayNow(IWatchableSnapshot<IMediaDatum> snapshot);

        void PlayNext(IMediaDatum datum);

        void PlayNext(IEnumerable<IMediaDatum> datums);

        void PlayNext(IWatchableSnapshot<IMediaDatum> snapshot);

        void PlayLater(IMediaDatum datum);

        void PlayLater(IEnumerable<IMediaDatum> datums);

        void PlayLater(IWatchableSnapshot<IMediaDatum> snapshot);

        /// <summary>
        /// Takes the start item separately from its parent collection, which is given either as a
        /// sequence or as a snapshot.
        /// </summary>
        void PlayFromHere(IMediaDatum datumToStartPlaybackFrom, IEnumerable<IMediaDatum> parentDatums);

        void PlayFromHere(IMediaDatum datumToStartPlaybackFrom, IWatchableSnapshot<IMediaDatum> parentSnapshot);

        void ShufflePlay(IMediaDatum datum);

        void ShufflePlay(IEnumerable<IMediaDatum> datums);

        void ShufflePlay(IWatchableSnapshot<IMediaDatum> snapshot);
    }

}
