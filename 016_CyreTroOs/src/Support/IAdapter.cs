namespace CyreTro.Os.Support
{
    /// <summary>
    /// A network adapter; Address is its IPv4 address as text, null when not connected.
    /// </summary>
    public interface IAdapter
    {
        string Address { get; }
    }
}
