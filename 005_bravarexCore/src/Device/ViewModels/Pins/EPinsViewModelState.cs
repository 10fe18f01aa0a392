/*
 * Has the same first five members in the same order as EPinConfigurationViewModelState, so members
 * with the same name share the same byte value.
 */
namespace bravarex.Core.Device.ViewModels.Pins
{
    public enum EPinsViewModelState : byte
    {
        Unsupported,
        Waiting,
        Empty,
        PinsAvailable,
        Error
    }
}
