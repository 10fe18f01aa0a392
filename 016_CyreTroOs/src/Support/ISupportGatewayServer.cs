using CyreTro.Os.App;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// The host's gateway server, which can be switched on and off.
    /// </summary>
    public interface ISupportGatewayServer
    {
        IWatchable<bool> Enabled { get; }
        void SetEnabled(bool aValue);
        string Port { get; }
        string Path { get; }
    }
}
