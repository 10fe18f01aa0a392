namespace bravarex.Navigation
{
    /// <summary>
    /// Defines behaviors expected of the platform level navigation manager.
    /// </summary>
    public interface INavigationManager
    {
        /// <summary>
        /// Kickstarts the MCXA core on navigation to this page.
        /// </summary>
        void KickStartCore();
    }
}
