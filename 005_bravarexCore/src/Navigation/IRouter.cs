/*
 * A router tied to one handler key reacts to each new AppState by adding show and close steps to
 * the given transaction.
 */
using Redux;

namespace bravarex.Core.Navigation
{
    public interface IRouter
    {
        string HandlerKey { get; }
        string RootSegment { get; }
        string CurrentRoute { get; } 
        
        void HandleNavigation(INavigationTransaction transaction, AppState newState);
    }
}
