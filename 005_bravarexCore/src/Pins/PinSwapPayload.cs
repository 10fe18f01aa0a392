/*
 * Bundles two pins into one read-only value, exposed as Pin1 and Pin2.
 */
namespace bravarex.Core.Pins;

public struct PinSwapPayload
{
    public PinSwapPayload(IPin pin1, IPin pin2)
    {
        Pin1 = pin1;
        Pin2 = pin2;
    }

    public IPin Pin1 { get; }
    public IPin Pin2 { get; }
}
