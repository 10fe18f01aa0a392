/*
 * Offers both a datum and a preset to pin, each with its own flag, IsDatum or IsPreset, that tells
 * the consumer which of DatumToPin and PresetToPin to read.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.PinsSelection
{
    public interface IPinsSelectionViewModelParams : IBravarexViewModelParams
    {
        string MediaEndpointId { get; }

        IMediaDatum DatumToPin { get; }

        string PresetSource { get; }

        IMediaPreset PresetToPin { get; }
        
        bool IsDatum { get; }
     
        bool IsPreset { get; }
    }
}
