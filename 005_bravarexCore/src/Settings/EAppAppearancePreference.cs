/*
 * The app appearance choice: light, dark or automatic.
 */
namespace bravarex.Core.Settings
{
    public enum EAppAppearancePreference
    {
        Light,
        Dark,
        Automatic
    }
}
