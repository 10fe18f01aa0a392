namespace Redux
{
    /// <summary>
    /// Redux reducer: it takes the previous state and an action and returns the next state.
    /// </summary>
    public delegate TState Reducer<TState>(TState previousState, IAction action);
}
