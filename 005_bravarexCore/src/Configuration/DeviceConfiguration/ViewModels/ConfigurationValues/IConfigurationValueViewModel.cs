/*
 * A generic editable setting: the view sets NewValue, IsValid, HasChanged and RequiresReboot
 * report on it, and CommandCommitChanges applies it.
 */
using MvvmCross.Commands;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels.ConfigurationValues
{
    public interface IConfigurationValueViewModel<TValue>
    {
        TValue NewValue { get; set; }
        bool IsValid { get; }
        bool HasChanged { get; }
        bool RequiresReboot { get; }
        IMvxCommand CommandCommitChanges { get; }
    }

    /// <summary>
    /// The internal extension adds UpdateState with a second type parameter, so internal code can
    /// push a TValueState in while public consumers see only the base interface.
    /// </summary>
    internal interface IInternalConfigurationValueViewModel<TValue, TValueState> :IConfigurationValueViewModel<TValue>
    {
        void UpdateState(TValueState state);
    }
}
