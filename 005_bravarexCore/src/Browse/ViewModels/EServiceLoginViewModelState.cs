/*
 * Display states of the service login screen, covering unsupported, disabled, busy, form, OAuth
 * and error states.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public enum EServiceLoginViewModelState
    {
        Unsupported,
        Disabled,
        Busy,
        Form,
        OAuth,
        Error
    }
}
