namespace bravarex.Common
{
    /// <summary>
    /// Provides a way to listen to events relating to <see cref="PeldevioSearchBar"/>.
    /// </summary>
    internal interface IPeldevioSearchBarListener
    {
        /// <summary>
        /// Indicates that the search state within <see cref="PeldevioSearchBar"/> has changed. 
        /// </summary>
        /// <param name="searchIsActive">
        /// A value indicating whether the search bar will, after this interaction, be in search mode or back to its default state.
        /// </param>
        void OnSearchStateChanged(bool searchIsActive);
    }
}
