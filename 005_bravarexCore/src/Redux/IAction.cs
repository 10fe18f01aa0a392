namespace Redux
{
    /// <summary>
    /// Marker of everything that can be dispatched to a store.
    /// </summary>
    public interface IAction
    {
    }
}
