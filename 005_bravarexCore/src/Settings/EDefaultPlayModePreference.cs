/*
 * The default play mode: play now or play from here.
 */
namespace bravarex.Core.Settings
{
    public enum EDefaultPlayModePreference
    {
        PlayNow,
        PlayFromHere
    }
}
