/*
 * Immutable parameters for the add-to-playlist view model: the snapshot id of the chosen items,
 * their source endpoint, an optional preset source and the endpoint ids to offer as targets.
 */
namespace bravarex.Core.Common.ViewModels.AddToPlaylist;

using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;

internal class AddToPlaylistViewModelParams : BravarexViewModelParams, IAddToPlaylistViewModeParams
{
    public AddToPlaylistViewModelParams(
        string sourceHandler,
        string routeSegment,
        string itemSnapshotId,
        string itemEndpointId,
        string itemPresetSource,
        IReadOnlyList<string> endpointIds)
        : base(sourceHandler, routeSegment)
    {
        this.ItemSnapshotId = itemSnapshotId;
        this.ItemEndpointId = itemEndpointId;
        this.ItemPresetSource = itemPresetSource;
        this.EndpointIds = endpointIds;
    }

    public string ItemSnapshotId { get; }

    public string ItemEndpointId { get; }

    public string ItemPresetSource { get; }

    public IReadOnlyList<string> EndpointIds { get; }

    /// <summary>
    /// Both flags can be true at once; the view model picks the preset path whenever a preset
    /// source is set.
    /// </summary>
    public bool IsDatums => !String.IsNullOrEmpty(this.ItemEndpointId);

    public bool IsPresets => !String.IsNullOrEmpty(this.ItemPresetSource);
}
