/*
 * Action with no data: only its type tells store handlers that the event happened.
 */
using Redux;

namespace bravarex.Core.Browse.Store
{
    class BrowseDiscoveryModeratorFired: IAction
	{
        public BrowseDiscoveryModeratorFired()
        {
        }
    }
}
