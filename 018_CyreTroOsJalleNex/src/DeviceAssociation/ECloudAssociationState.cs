/*
 * Bit flags for a device's cloud association; named composites combine them, e.g. DeviceNotPresent
 * is 4|8|16 = 28.
 */
namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    using System;

    [Flags]
    public enum ECloudAssociationState
    {
        /// <summary>
        /// Zero, so HasFlag(NotReady) is true for every value.
        /// </summary>
        NotReady = 0,
        NotSupported = 1,
        NotAssociated = 2,
        Associated = 4,
        NotPresent = 8,
        ToCurrentUser = 16,
        Unclaimed = 32,
        DeviceAssociatedRequestSent = 64,
        DeviceNotPresent = Associated | NotPresent | ToCurrentUser,
        AssociatedToCurrentUser = Associated | ToCurrentUser
    }
}
