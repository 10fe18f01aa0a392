namespace bravarex.Browse
{
    /// <summary>
    /// Provides the view state model for <see cref="SearchableAdaptiveListGridContentView"/>.
    /// </summary>
    internal enum ESearchableAdaptiveListGridContentViewState
    {
        /// <summary>
        /// The screen is showing the search results and the alphamaps are normal.
        /// </summary>
        Search,

        /// <summary>
        /// The screen is showing the standard contents and the alphamaps are for the contents.
        /// </summary>
        Contents
    }
}
