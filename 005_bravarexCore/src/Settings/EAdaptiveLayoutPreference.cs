/*
 * Whether adaptive layout is set manually or chosen automatically.
 */
namespace bravarex.Core.Settings
{
    public enum EAdaptiveLayoutPreference
    {
        Manual,
        Automatic
    }
}
