/*
 * When auto-lock applies: never, only whilst charging, or always.
 */
namespace bravarex.Core.Settings
{
    public enum EAutoLockPreference
    {
        Never,
        WhilstCharging,
        Always
    }
}
