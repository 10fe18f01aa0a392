/*
 * Playlist editing contract: play now, next or later for one datum or many, play from a point
 * within a collection, delete or reorder presets, and chunked inserts that continue from a
 * returned position.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public interface IStandardPlaylistWriter
    {
        Task Play(IMediaDatum datum);
        Task Play(IEnumerable<IMediaDatum> datums);
        Task PlayNext(IMediaDatum datum);
        Task PlayNext(IEnumerable<IMediaDatum> datums);
        Task PlayLater(IMediaDatum datum);
        Task PlayLater(IEnumerable<IMediaDatum> datums);

        /// <summary>
        /// Takes the datums to play from, together with the datums that come before them in the
        /// same parent collection.
        /// </summary>
        Task PlayFromHere(IEnumerable<IMediaDatum> datumsToPlayFrom, IEnumerable<IMediaDatum> priorDatumsFromParentCollection);

        /// <summary>
        /// Each chunked call runs against the given watchable thread and resolves to a preset
        /// identifier.
        /// </summary>
        Task<IMediaPresetIdentifier> PlayNowChunked(IWatchableThread thread, IEnumerable<IMediaDatum> datums);
        Task<IMediaPresetIdentifier> PlayNextChunked(IWatchableThread thread, IEnumerable<IMediaDatum> datums);
        Task<IMediaPresetIdentifier> PlayLaterChunked(IWatchableThread thread, IEnumerable<IMediaDatum> datums);
        /// <summary>
        /// Takes an identifier returned by an earlier chunked call as the playlist point to add the
        /// next datums from.
        /// </summary>
        Task<IMediaPresetIdentifier> ContinueChunkedInsert(IWatchableThread thread, IMediaPresetIdentifier playlistPointToAddFrom, IEnumerable<IMediaDatum> datums);

        Task Delete(IMediaPreset preset);
        Task Delete(IEnumerable<IMediaPreset> presets);
        Task DeleteAll();

        /// <summary>
        /// The first argument is the preset to place after, and the second is the preset, or
        /// presets, to move.
        /// </summary>
        Task Reorder(IMediaPreset afterPreset, IMediaPreset preset);
        Task Reorder(IMediaPreset afterPreset, IEnumerable<IMediaPreset> presets);

        uint TracksMax { get; }
    }
}
