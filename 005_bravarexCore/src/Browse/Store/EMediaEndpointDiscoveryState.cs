/*
 * Discovery stages a media endpoint can be in.
 */
namespace bravarex.Core.Browse.Store
{
    public enum EMediaEndpointDiscoveryState
    {
        Available,
        Discovered,
        Searching,
        Undiscovered
    }
}
