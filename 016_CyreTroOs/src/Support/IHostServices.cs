namespace CyreTro.Os.Support
{
    /// <summary>
    /// Services of the hosting process; none of its members are used yet.
    /// </summary>
    public interface IHostServices
    {
    }
}
