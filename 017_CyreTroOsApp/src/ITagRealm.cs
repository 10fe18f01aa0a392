namespace CyreTro.Os.App
{
    /// <summary>
    /// Provides access to tags by name for a given realm.
    /// </summary>
    public interface ITagRealm
    {
        /// <summary>
        /// Looks up a tag by its name within this realm.
        /// </summary>
        ITag this[string aName] { get; }
    }
}
