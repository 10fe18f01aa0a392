using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The gateway server as the OS layer shows it.
    /// </summary>
    public interface IGatewayServer
    {
        IWatchable<bool> Enabled { get; }
        void SetEnabled(bool aValue);
        string Port { get; }
        string Path { get; }
    }
}
