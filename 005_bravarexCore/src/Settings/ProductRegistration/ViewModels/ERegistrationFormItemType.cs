/*
 * How a registration form item is shown: display, text entry, picker, segment, switch or button.
 */
namespace bravarex.Core.Settings.ProductRegistration.ViewModels
{
    public enum ERegistrationFormItemType
    {
        Display, TextEntry, Picker, Segment, Switch, Button
    }
}
