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

	/// <summary>
	/// Base for a menu row: a fixed title, type and command, plus a subtitle subclasses may change.
	/// </summary>
	abstract class SettingsMenuItemBase : DisposableMvxViewModel, ISettingsMenuItem, IComparable<SettingsMenuItemBase>
	{
		/// <summary>
		/// Items built without a type default to navigating items.
		/// </summary>
		public SettingsMenuItemBase(string title, IMvxCommand command)
		: this(title, ESettingsMenuItemType.Navigates, command)
		{
		}
		public SettingsMenuItemBase(string title, ESettingsMenuItemType itemType, IMvxCommand command)
		{
			this.title = title;
			this.command = command;
			this.itemType = itemType;
			this.subtitle = string.Empty;
		}

		public string Title => this.title;
		public string Subtitle => this.subtitle;
		public ESettingsMenuItemType MenuItemType => this.itemType;
		public IMvxCommand Command => this.command;


		/// <summary>
		/// Orders by title ignoring case using ordinal comparison, so the ordering does not depend
		/// on culture.
		/// </summary>
		public int CompareTo(SettingsMenuItemBase other)
		{
			return string.Compare(this.title, other.title, StringComparison.OrdinalIgnoreCase);
		}


		private readonly string title;

		protected string subtitle;

		private readonly ESettingsMenuItemType itemType;

		private readonly IMvxCommand command;
	}

	/// <summary>
	/// Plain menu row with no state of its own beyond title, type and command.
	/// </summary>
	class BasicSettingsMenuItem : SettingsMenuItemBase
  {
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
