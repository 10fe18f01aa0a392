namespace CyreTro.Os.App
{
    /// <summary>
    /// Provides access to all pins realm tags.
    /// </summary>
    public interface ITagRealmPins : ITagRealm
    {
        /// <summary>
        /// Tags matching the fields of a pin, such as its URI, type, mode, title and shuffle flag.
        /// </summary>
        ITag Uri { get; }
        ITag Type { get; }
        ITag Mode { get; }
        ITag Title { get; }
        ITag Shuffle { get; }
    }
}
