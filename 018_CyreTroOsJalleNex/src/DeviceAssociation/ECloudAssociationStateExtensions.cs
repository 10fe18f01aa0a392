/*
 * Extension predicates that read an ECloudAssociationState as a set of flags, mostly by testing
 * one bit with a bitwise AND, while the readiness checks compare the whole value.
 */
namespace CyreTro.Os.JalleNex.DeviceAssociation;

public static class ECloudAssociationStateExtensions
{
    public static bool IsAssociated(this ECloudAssociationState associationState)
    {
        return (associationState & ECloudAssociationState.Associated) != 0;
    }

    public static bool IsNotAssociated(this ECloudAssociationState associationState)
    {
        return (associationState & ECloudAssociationState.NotAssociated) != 0;
    }

    public static bool IsUnclaimed(this ECloudAssociationState associationState)
    {
        return (associationState & ECloudAssociationState.Unclaimed) != 0;
    }

    public static bool IsAssociatedWithCurrentUser(this ECloudAssociationState associationState)
    {
        // Both bits must be set, so a value carrying ToCurrentUser without Associated returns
        // false.
        return IsAssociated(associationState) && (associationState & ECloudAssociationState.ToCurrentUser) != 0;
    }

    public static bool IsDeviceAvailable(this ECloudAssociationState associationState)
    {
        // Inverted test: true when the NotPresent bit is clear, so a value with no flags set
        // counts as available.
        return (associationState & ECloudAssociationState.NotPresent) == 0;
    }

    public static bool IsUnsupported(this ECloudAssociationState associationState)
    {
        return (associationState & ECloudAssociationState.NotSupported) != 0;
    }

    public static bool IsNotReady(this ECloudAssociationState associationState)
    {
        // Exact equality, not a bit test, so NotReady combined with another flag is not reported
        // as not ready.
        return associationState == ECloudAssociationState.NotReady;
    }

    public static bool IsReady(this ECloudAssociationState associationState)
    {
        // Only the exact NotReady value returns false here; every other value counts as ready.
        return !IsNotReady(associationState);
    }
}
