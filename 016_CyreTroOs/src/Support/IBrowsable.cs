namespace CyreTro.Os.Support
{
    /// <summary>
    /// Content a UPnP media server browses; handed through to the support server.
    /// </summary>
    public interface IBrowsable
    {
    }
}
