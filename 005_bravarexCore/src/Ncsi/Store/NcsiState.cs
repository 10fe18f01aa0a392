/*
 * Holds the connectivity status, which only the constructors set; the parameterless constructor
 * starts at InternetAccess.
 */
namespace bravarex.Core.Ncsi.Store;

public class NcsiState
{
    public NcsiState()
    {
        ConnectionStatus = ENetworkConnectivityStatus.InternetAccess;
    }

    public NcsiState(ENetworkConnectivityStatus connectionStatus)
    {
        ConnectionStatus = connectionStatus;
    }

    public ENetworkConnectivityStatus ConnectionStatus { get; private set; }
}
