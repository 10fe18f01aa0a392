/*
 * Application state with a numeric version.
 */
namespace bravarex.Core
{
    public interface IAppState
    {
        uint Version { get; }
    }
}
