namespace bravarex.Core.Common.ViewModels.Actions
{
    /// <summary>
    /// LoginForm and LoggingIn cover actions that need a service login before they can run.
    /// </summary>
    public enum EActionsViewModelState
    {
        Unknown,

        // Inital state
        Loading,

        // Fetched actions ready to be used
        ActionsAvailable,

        // Error on fetch or login error
        Error,

        LoginForm,
        LoggingIn,

        // Not fetch error, just no actions available
        Empty,
    }
}
