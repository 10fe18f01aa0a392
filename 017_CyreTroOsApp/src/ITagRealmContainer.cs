namespace CyreTro.Os.App
{
    /// <summary>
    /// Provides access to all container realm tags.
    /// </summary>
    public interface ITagRealmContainer : ITagRealm
    {
        /// <summary>
        /// Id, title, description and artwork tags for containers.
        /// </summary>
        ITag Id { get; }
        ITag Title { get; }
        ITag Description { get; }
        ITag Artwork { get; }
    }
}
