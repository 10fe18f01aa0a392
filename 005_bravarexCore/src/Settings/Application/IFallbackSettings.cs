/*
 * A generic contract for settings that can be converted into a state value of type T.
 */
namespace bravarex.Core.Settings.Application
{
    public interface IFallbackSettings<T>
    {
        T ToState();
    }
}
