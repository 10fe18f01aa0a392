/*
 * Settings menu row that adds nothing to SettingsMenuItemBase; both constructors forward the
 * title, the optional item type and the command unchanged.
 */
using System;
using MvvmCross.Commands;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using bravarex.Core.Settings.About.Store;
using bravarex.Core.Settings.Newsfeed.Store;
using bravarex.Core.Navigation;
using bravarex.Core.Navigation.Store;
using MvvmCross;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using bravarex.Core.Common.ViewModels;
using Redux;

namespace bravarex.Core.Settings
{
  using bravarex.Core.Account.Store;
  using bravarex.Core.Common.ViewModels.Actions;
  using System.Reactive;

	class BasicSettingsMenuItem : SettingsMenuItemBase
  {
    /// <summary>
    /// With no item type given, the base constructor picks ESettingsMenuItemType.Navigates, so this
    /// form suits rows that open another page.
    /// </summary>
    public BasicSettingsMenuItem(string title, IMvxCommand command)
    : base(title, command)
    {
    }

    public BasicSettingsMenuItem(string title, ESettingsMenuItemType itemType, IMvxCommand command)
    : base(title, itemType, command)
    {
    }
  }
}
