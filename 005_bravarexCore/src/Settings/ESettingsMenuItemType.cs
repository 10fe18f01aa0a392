namespace bravarex.Core.Settings
{
    /// <summary>
    /// The type picks how the settings row is decorated and what selecting it does.
    /// </summary>
    public enum ESettingsMenuItemType
    {
        Plain,      // Does not display a badge or warning
        Navigates,  // Displays a badge and is intended to be navigated by the user
        OpensExternally,    // Displays a warning and opens a link to the applications subscreen
    }
}
