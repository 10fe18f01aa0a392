/*
 * List is the first member and so the value of an unset state.
 */
namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels
{
    public enum ESourceConfigurationViewModelState
    {
        List,
        Busy,
        Error,
        Success
    }
}
