/*
 * Reduces connectivity state: startup preparation resets it, a connection state action replaces
 * it, and any other action returns the state unchanged.
 */
using Core.Common.Redux;
using Redux;

namespace bravarex.Core.Ncsi.Store;

internal class NcsiReducer
{
    public NcsiState Reduce(NcsiState state, IAction action)
    {
        return action switch
        {
            PrepareForStartup prepareAction => PrepareForStartup(state, prepareAction),
            NcsiSetConnectionState setAction => SetConnectionState(state, setAction),
            _ => state,
        };
    }

    private NcsiState PrepareForStartup(NcsiState state, PrepareForStartup action)
    {
        // The default NcsiState reports InternetAccess, not NoNetwork, until a real status is
        // dispatched.
        return new();
    }

    private NcsiState SetConnectionState(NcsiState state, NcsiSetConnectionState action)
    {
        // A new state object is returned each time; the old one is never changed.
        return new(action.NewStatus);
    }
}
