namespace CyreTro.Os.Support
{
    /// <summary>
    /// A setting of the host that can be watched; none of its members are used yet.
    /// </summary>
    public interface IWatchableSetting<T>
    {
    }
}
