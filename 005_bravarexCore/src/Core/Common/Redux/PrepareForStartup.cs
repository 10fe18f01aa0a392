using Redux;

namespace Core.Common.Redux
{
    /// <summary>
    /// Dispatched once when the store is built, so each slice can reset what must not survive a restart.
    /// </summary>
    public class PrepareForStartup : IAction
    {
    }
}
