namespace CyreTro.Os.App
{
    /// <summary>
    /// Provides access to all global realm tags.
    /// </summary>
    public interface ITagRealmGlobal : ITagRealm
    {
        /// <summary>
        /// The global realm shown here contains only a hash tag.
        /// </summary>
        ITag Hash { get; }
    }
}
