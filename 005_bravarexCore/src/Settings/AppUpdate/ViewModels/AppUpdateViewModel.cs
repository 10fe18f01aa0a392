/*
 * View model for the app-update page that mirrors the store's AppUpdate state into bindable
 * Available, Version and Notes properties. A store subscription pushes each changed state through
 * Update. The update command stays disabled until SetUpdateInvoker supplies a real action.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

using MvvmCross;
using MvvmCross.Commands;

using meldaTo;

using Redux;

using bravarex.Core.Common;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.AppUpdate.Store;
using CyreTro.Os.App;

namespace bravarex.Core.Settings.AppUpdate.ViewModels
{
	public class AppUpdateViewModel : MoreViewModelBase<DefaultViewModelParams>, IAppUpdateViewModel
	{
		readonly IDisposable storeSubscription;

		public AppUpdateViewModel()
		{
			// These defaults hold until the store delivers a state.
			available = false;
			version = string.Empty;
			notes = new List<string>();

			// The handler runs only when the wrapped AppUpdate state differs from the previous
			// one, judged by the wrapper's equality. Exceptions are logged and swallowed so the
			// subscription stays alive.
			storeSubscription = store
				.DistinctUntilChanged(state => new Utility.ReferenceWrapper<AppUpdateState>(state.Settings.AppUpdate))
				.Subscribe(state =>
				{
					try
					{
						Update(state.Settings.AppUpdate);
					}
					catch (Exception e)
					{
						Mvx.IoCProvider.Resolve<ILog>().With(nameof(AppUpdateViewModel), "ctr()").Write($"Subscribe error {e.Message}");
					}
				});

			// Placeholder command whose can-execute check returns false, so bound controls stay
			// disabled until SetUpdateInvoker replaces it.
			CommandUpdate = new MvxCommand(() =>
			{
				Mvx.IoCProvider.Resolve<ILog>().With(nameof(AppUpdateViewModel), nameof(CommandUpdate)).Write("CommandUpdate has not be set");
			},
			() => false);

			PageTitle = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("Settings.Software.Updates", "App Updates");
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				storeSubscription.Dispose();
			}
		}

		public override void OnInitialized()
		{
		}

		public bool Available
		{
			get => available;
			private set { SetProperty(ref available, value); }
		}
		bool available;

		public string Version
		{ 
			get => version;
			private set { SetProperty(ref version, value); }
		}
		string version;

		public IReadOnlyList<string> Notes
		{
			get => notes;
			private set { SetProperty(ref notes, value); }
		}
		IReadOnlyList<string> notes;

		public void SetUpdateInvoker(IAppUpdateInvoker invoker)
		{
			CommandUpdate = new MvxCommand(() => invoker.Update());
			// The property's private setter raises no notification, so this call is what makes
			// bindings pick up the new command. The new command has no can-execute check, so it is
			// always enabled.
			RaisePropertyChanged(() => CommandUpdate);
		}
		public IMvxCommand CommandUpdate { get; private set; }

		private void Update(AppUpdateState state)
		{
			Available = state.Available;
			Version = state.Version;
			Notes = state.Notes;
		}
	}
}
