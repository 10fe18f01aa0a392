/*
 * Minimal store contract: dispatch an action and get an IAction back.
 */
namespace Redux
{
    public interface IStore
    {
        IAction Dispatch(IAction action);
    }
}
