/*
 * One radio preset as bound in the view: display fields, the underlying media preset, and pin and
 * play commands.
 */
using MvvmCross.Commands;
using CyreTro.Os.App;
using System;

namespace bravarex.Core.Browse.RadioPresets.ViewModels
{
    /// <summary>
    /// IEquatable lets collections and comparisons match presets by the implementer's equality rule
    /// rather than by reference.
    /// </summary>
    public interface IRadioPreset : IEquatable<IRadioPreset>
    {
        string Title { get; }

        string ArtworkUri { get; }

        string Bitrate { get; }

        bool Playing { get; }

        IMediaPreset MediaPreset { get; }

        IMvxCommand CommandPinPreset { get; }

        IMvxCommand CommandPlay { get; }
    }
}
