/*
 * Lists the options for one enum preference type, with a command that receives the chosen option.
 * The Enum constraint lets the same shape serve any preference enum, such as EAutoLockPreference.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public interface ISettingsPreferencesViewModel<TPreferenceType> : IBravarexViewModel, IMvxViewModel where TPreferenceType : Enum
    {
        IReadOnlyList<ISettingsPreferenceViewModel<TPreferenceType>> Preferences { get; }

        IMvxCommand<ISettingsPreferenceViewModel<TPreferenceType>> CommandSetNewPreference { get; }
    }
}
