/*
 * What a registration field holds: default, name, email, postcode, country or space.
 */
namespace bravarex.Core.Settings.ProductRegistration.ViewModels
{
    public enum ERegistrationFormItemContentType
    {
        Default, Name, Email, Postcode, Country, Space
    }
}
