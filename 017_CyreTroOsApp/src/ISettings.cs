/*
 * Read-only settings that an indexer looks up as strings by string key.
 */
namespace CyreTro.Os.App
{
    public interface ISettings
    {
        string this[string aKey] { get; }
    }
}
