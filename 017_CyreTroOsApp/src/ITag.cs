namespace CyreTro.Os.App
{
    /// <summary>
    /// A container for the detailed description of what a <see cref="ITag"/> is used for in media datum.
    /// </summary>
    public interface ITag
    {
        /// <summary>
        /// Ids are unique across all realms; ITagManager looks tags up by this id.
        /// </summary>
        uint Id { get; }
        TagRealm Realm { get; }
        string Name { get; }
        string FullName { get; }

        /// <summary>
        /// Flags that describe how a tag is used, such as whether it is a key, numeric, searchable,
        /// articled or hyper.
        /// </summary>
        bool IsKey { get; }
        bool IsNumeric { get; }
        bool IsSearchable { get; }
        bool IsArticled { get; }
        bool IsHyper { get; }
    }
}
