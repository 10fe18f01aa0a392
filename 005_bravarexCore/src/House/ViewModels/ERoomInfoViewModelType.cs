/*
 * Internal to the assembly, so only code in this assembly can use these three roles; Master is the
 * default.
 */
namespace bravarex.Core.House.ViewModels
{
    internal enum ERoomInfoViewModelType
    {
        Master,
        Current,
        Listener
    }
}
