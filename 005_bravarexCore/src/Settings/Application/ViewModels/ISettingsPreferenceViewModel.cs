/*
 * One selectable option in an enum-typed preference list: its value, its description and whether
 * it is selected.
 */
using System;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public interface ISettingsPreferenceViewModel<TPreferenceType> where TPreferenceType : Enum
    {
        bool IsSelected { get; }

        string PreferenceDescription { get; }

        TPreferenceType Preference { get; }
    }
}
