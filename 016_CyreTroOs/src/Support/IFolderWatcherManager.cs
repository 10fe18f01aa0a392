namespace CyreTro.Os.Support
{
    /// <summary>
    /// Watches the host's music folders; none of its members are used yet.
    /// </summary>
    public interface IFolderWatcherManager
    {
    }
}
