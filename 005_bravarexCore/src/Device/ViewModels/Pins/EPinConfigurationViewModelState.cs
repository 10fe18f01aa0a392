/*
 * Byte-backed; Unsupported is zero and so the default. Edit appears here but not in
 * EPinsViewModelState.
 */
namespace bravarex.Core.Device.ViewModels.Pins
{
    public enum EPinConfigurationViewModelState : byte
    {
        Unsupported,
        Waiting,
        Empty,
        PinsAvailable,
        Error,
        Edit
    }
}
