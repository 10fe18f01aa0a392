/*
 * One registration form field. It has a display type and content type, a title and an editable
 * value, picker options, string mappings, an API key, a required flag and visibility info.
 */
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings.ProductRegistration.ViewModels
{
    public interface IRegistrationFormItem : IMvxViewModel
    {
        ERegistrationFormItemType Type { get; }

        ERegistrationFormItemContentType ContentType { get; }

        string Title { get; }

        string Value { get; set; }

        List<string> Options { get; }

        Dictionary<string, string> Mappings { get; }

        string API_key { get; }

        bool IsRequired { get; }

        ItemVisibilityInfo VisibilityInfo { get; }

    }
}
