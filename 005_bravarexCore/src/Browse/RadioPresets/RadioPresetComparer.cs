using System;

using Core.Common;
using Core.Common.Support;

using bravarex.Core.Browse.RadioPresets.Store;
using bravarex.Core.Common.Snapshots;
using bravarex.Core.Browse.RadioPresets.ViewModels;

namespace bravarex.Core.Browse.RadioPresets
{
    /// <summary>
    /// Special comparer for RadioPresetCells as they require more manual introspection 
    /// to effectively reconfigure the collection!
    /// </summary>
    class RadioPresetComparer : IChangeComparer<IRadioPreset>
    {
        /// <summary>
        /// Title, bitrate and artwork are not enough on their own; the underlying media preset must
        /// also match for two cells to count as equal.
        /// </summary>
        readonly MediaPresetComparer presetComparer = new MediaPresetComparer();

        /// <summary>
        /// Despite its name, this returns true when the presets are the same, and true is the
        /// result Equals relies on.
        /// </summary>
        public bool StateChanged(IRadioPreset x, IRadioPreset y)
        {
            return   x.Title == y.Title &&
                     x.Bitrate == y.Bitrate &&
                     x.ArtworkUri == y.ArtworkUri &&
                     // It's imperative to inspect the media preset comparison here
                     presetComparer.Equals(x.MediaPreset, y.MediaPreset);
        }
        public int GetStateHashCode(IRadioPreset obj)
        {
            // The hash uses only the title, so two presets with the same title share a hash and
            // are then told apart by StateChanged. A null title throws here.
            return obj.Title.GetHashCode();
        }

        public bool Equals(IRadioPreset x, IRadioPreset y)
        {
            var xHash = GetHashCode(x);
            var yHash = GetHashCode(y);

            return xHash == yHash && StateChanged(x, y);
        }

        public int GetHashCode(IRadioPreset obj)
        {
            return GetStateHashCode(obj);
        }
    }
}
