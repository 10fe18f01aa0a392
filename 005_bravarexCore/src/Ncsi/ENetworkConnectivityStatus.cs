/*
 * Combinable connectivity flags; NoNetwork is zero, meaning no bit set, and
 * LocalNetworkConnectionActive | InternetAccess gives 5.
 */
using System;

namespace bravarex.Core.Ncsi
{
    [Flags]
    public enum ENetworkConnectivityStatus
    {
        NoNetwork = 0,
        LocalNetworkConnectionActive = 1,
        LocalNetworkAccessOnly = 2,
        InternetAccess = 4,
        Unknown = 8
    }
}
