/*
 * Concrete actions snapshots for media datums and for presets. Each type sets only its own CanRead
 * flag to true and offers factories that wrap one item or a sequence in an
 * EnumerableWatchableSnapshot.
 */
using System.Collections;
using System.Collections.Generic;
using CyreTro.MediaEndpoint;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.Actions.Model
{
    internal class DatumActionsSnapshot : ActionsSnapshot<IMediaDatum>
    {
        public DatumActionsSnapshot(IWatchableSnapshot<IMediaDatum> snapshot) : base(snapshot)
        {
        }

        public override bool CanReadAsDatums => true;

        public static DatumActionsSnapshot FromDatum(IMediaDatum datum)
        {
            // A single datum becomes a one-element array, so it goes through the same path as a
            // sequence.
            return FromDatums(new[]
            {
                datum
            });
        }

        public static DatumActionsSnapshot FromDatums(IEnumerable<IMediaDatum> datums)
        {
            return new DatumActionsSnapshot(new EnumerableWatchableSnapshot<IMediaDatum>(datums));
        }
    }
    
    internal class PresetActionsSnapshot : ActionsSnapshot<IMediaPreset>
    {
        public PresetActionsSnapshot(IWatchableSnapshot<IMediaPreset> snapshot) : base(snapshot)
        {
        }

        public override bool CanReadAsPresets => true;

        public static PresetActionsSnapshot FromPreset(IMediaPreset preset)
        {
            // Same one-element wrapping as FromDatum, applied to a preset.
            return FromPresets(new[]
            {
                preset
            });
        }

        public static PresetActionsSnapshot FromPresets(IEnumerable<IMediaPreset> presets)
        {
            return new PresetActionsSnapshot(new EnumerableWatchableSnapshot<IMediaPreset>(presets));
        }
    }
}
