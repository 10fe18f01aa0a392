namespace CyreTro.Os.App
{
    /// <summary>
    /// Provides access to all image realm tags.
    /// </summary>
    public interface ITagRealmImage : ITagRealm
    {
        /// <summary>
        /// Type, dimensions and codec tags for images.
        /// </summary>
        ITag Type { get; }
        ITag Title { get; }
        ITag Embedded { get; }
        ITag Codec { get; }
        ITag Width { get; }
        ITag Height { get; }
    }
}
