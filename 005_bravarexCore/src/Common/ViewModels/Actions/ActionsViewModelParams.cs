/*
 * Carries the parameters for the actions page in two shapes: datum parameters with a media
 * endpoint id and optional parent and pinnable datums, and preset parameters with a preset source.
 * Both hold the snapshot source id used to fetch the items, and ActionsViewModel picks its mode by
 * which interface it receives.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.Actions;

internal class DatumActionsViewModelParams : BravarexViewModelParams, IDatumActionsViewModelParams
{
    /// <summary>
    /// The shorter overloads chain down to the six-argument one, passing null for the parent and
    /// pinnable datums they lack.
    /// </summary>
    public DatumActionsViewModelParams(string sourceHandler, string segment, string snapshotSourceId, string mediaEndpointId) : this(sourceHandler, segment, snapshotSourceId, mediaEndpointId, null) { }

    public DatumActionsViewModelParams(string sourceHandler, string segement, string snapshotSourceId, string mediaEndpointId,
        IMediaDatum parentDatum) : this(sourceHandler, segement, snapshotSourceId, mediaEndpointId, parentDatum, null) { } 

    public DatumActionsViewModelParams(string sourceHandler, string segment, string snapshotSourceId, string mediaEndpointId,
        IMediaDatum parentDatum, IMediaDatum pinnableDatum)
        : base(sourceHandler, segment)
    {
        SnapshotSourceId = snapshotSourceId;
        MediaEndpointId = mediaEndpointId;
        ParentDatum = parentDatum;
        PinnableDatum = pinnableDatum;
    }

    public string SnapshotSourceId { get; private set; }
    public string MediaEndpointId { get; private set; }
    public IMediaDatum ParentDatum { get; private set; }
    public IMediaDatum PinnableDatum { get; private set; }
}

internal class PresetActionsViewModelParams : BravarexViewModelParams, IPresetActionsViewModelParams
{
    /// <summary>
    /// Takes no media endpoint id, because ActionsViewModel derives it from the preset.
    /// </summary>
    public PresetActionsViewModelParams(string sourceHandler, string segment, string snapshotSourceId, string presetSource) 
        : base(sourceHandler, segment)
    {
        SnapshotSourceId = snapshotSourceId;
        PresetSource = presetSource;
    }

    public string SnapshotSourceId { get; private set; }
    public string PresetSource { get; private set; }
}
