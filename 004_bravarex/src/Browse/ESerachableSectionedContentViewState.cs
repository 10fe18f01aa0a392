namespace bravarex.Browse
{
    /// <summary>
    /// Provides the view state model for <see cref="SerachableSectionedContentView"/>.
    /// </summary>
    internal enum ESerachableSectionedContentViewState
    {
        /// <summary>
        /// The screen is showing its contents and can accept searches.
        /// </summary>
        Contents,

        /// <summary>
        /// The screen is showing its results view BEFORE any search has actually begun.
        /// </summary>
        Search
    }
}
