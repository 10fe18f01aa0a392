/*
 * Result of invoking a pin by index; Success is 0 and the failures take 1 to 3 in order.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Pins
{
    public enum EPinInvokeResult
    {
        Success = 0,
        PinsUnavailable,
        PinNotSet,
        IndexTooLarge
    }
}
