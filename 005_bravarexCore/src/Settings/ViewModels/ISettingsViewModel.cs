/*
 * Top-level settings screen: read-only menu sections, the login state with full name and email, an
 * account command, and a command that receives the selected menu item. It also implements
 * IPeldevioSidebarModalDelegate.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Presentation;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings.ViewModels
{
    public interface ISettingsViewModel : IBravarexViewModel, IMvxViewModel, IPeldevioSidebarModalDelegate
    {
        IReadOnlyList<ISettingsMenuItem> Sections { get; }

        bool IsLoggedIn { get; }

        string Fullname { get; }

        String Email { get; }

        IMvxCommand CommandAccount { get; }

        IMvxCommand<ISettingsMenuItem> CommandSelect { get; }
    }
}
