/*
 * Redux actions for connectivity: a payload-free refresh marker and a carrier for the new status.
 */
using Redux;

namespace bravarex.Core.Ncsi.Store;

public class NcsiSetRefreshing : IAction
{
    /* Nothing to see here folks! */
}

public class NcsiSetConnectionState(ENetworkConnectivityStatus newStatus) : IAction
{
    public ENetworkConnectivityStatus NewStatus { get; private set; } = newStatus;
}
