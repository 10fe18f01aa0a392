/*
 * Action parameters for presets, adding a preset source string.
 */
namespace bravarex.Core.Common.ViewModels.Actions
{
    public interface IPresetActionsViewModelParams : IActionsViewModelParams
    {
        string PresetSource { get; }
    }
}
