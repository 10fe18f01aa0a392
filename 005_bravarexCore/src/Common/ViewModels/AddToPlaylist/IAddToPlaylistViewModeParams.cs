/*
 * Add-to-playlist inputs: the item's snapshot id, endpoint id and preset source, plus a list of
 * endpoint ids.
 */
using System.Collections.Generic;

namespace bravarex.Core.Common.ViewModels.AddToPlaylist
{
    public interface IAddToPlaylistViewModeParams : IBravarexViewModelParams
    {
        string ItemSnapshotId { get; }

        string ItemEndpointId { get; }

        string ItemPresetSource { get; }

        IReadOnlyList<string> EndpointIds { get; }
    }
}
