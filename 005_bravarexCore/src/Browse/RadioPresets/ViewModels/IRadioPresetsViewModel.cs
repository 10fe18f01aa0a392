/*
 * Radio presets screen: its state, error text, preset collection, source and provider names, and
 * play and pin commands.
 */
using bravarex.Core.Common.ViewModels;
using System.Collections.ObjectModel;
using MvvmCross.Commands;

namespace bravarex.Core.Browse.RadioPresets.ViewModels
{
    public interface IRadioPresetsViewModel : IBravarexViewModel
    {
        string ErrorMessageText { get; }

        ERadioPresetViewModelState ViewModelState { get; }

        /// <summary>
        /// An ObservableCollection, so bound views see items added or removed in place.
        /// </summary>
        ObservableCollection<IRadioPreset> RadioPresets { get; }

        string SourceName { get; }

        string ProviderName { get; }

        /// <summary>
        /// These commands take the preset as a parameter, as an alternative to each preset's own
        /// commands.
        /// </summary>
        IMvxCommand<IRadioPreset> CommandPlay { get; }

        IMvxCommand<IRadioPreset> CommandPinPreset { get; }
    }
}
