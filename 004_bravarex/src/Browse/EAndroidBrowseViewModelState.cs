/*
 * States of the Android browse view model: not configured, configured, and searching.
 */
namespace bravarex.Browse
{
    internal enum EAndroidBrowseViewModelState
    {
        NoConfigured,
        HasConfigured,
        Search
    }
}
