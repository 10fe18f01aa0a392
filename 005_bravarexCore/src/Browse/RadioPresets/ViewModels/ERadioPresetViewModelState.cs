/*
 * Display states of the radio presets screen.
 */
namespace bravarex.Core.Browse.RadioPresets.ViewModels
{
    public enum ERadioPresetViewModelState
    {
        Loading,
        Empty,
        PresetsAvailable,
        Error,
        NoNetwork,
    }
}
