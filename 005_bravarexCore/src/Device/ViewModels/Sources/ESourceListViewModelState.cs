/*
 * Byte-backed; Default is zero and is the value of an unset state.
 */
namespace bravarex.Core.Device.ViewModels.Sources
{
    public enum ESourceListViewModelState : byte
    {
        Default,
        NoExternal,
        AllInvisible
    }
}
