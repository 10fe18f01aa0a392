/*
 * Read-only values returned when a limited-input sign-in flow begins.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public interface ILimitedInputFlowResponse
    {
        string DeviceCode { get; }
        string UserAuthCode { get; }
        string VerificationUrl { get; }
        uint ExpiresIn { get; }
    }
}
