/*
 * Device support states; the default enum value, zero, is NoRoom rather than Available.
 */
namespace StreamingService
{
    public enum EDeviceSupportState
    {
        NoRoom,
        NoSource,
        NoFirmwareSupport,
        NotAssociated,
        Available
    }
}
