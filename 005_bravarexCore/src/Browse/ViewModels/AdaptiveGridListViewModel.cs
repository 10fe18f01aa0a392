/*
 * Decides whether an endpoint's content is shown as a list or a grid and exposes the result as the
 * bindable LayoutMode. A stored per-list layout mode from the preference manager always wins.
 * Without one, the app-wide Automatic preference uses a mode guessed from the first item of the
 * newest snapshot, and any other preference gives List. The manager's two observables are
 * subscribed in OnInitialized, and both they and UpdateSnapshot lead into UpdateLayoutMode, keyed
 * by the id from GetPreferenceId. The toggle command only stores a new mode in the manager;
 * LayoutMode itself changes only inside UpdateLayoutMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using MvvmCross.Commands;
using meldaTo;
using CyreTro.Os.App;
using bravarex.Core.Browse.Store;
using bravarex.Core.Common.Snapshots;
using bravarex.Core.Settings;
using bravarex.Core.Support.Extensions;

namespace bravarex.Core.Browse.ViewModels
{
    public class AdaptiveGridListViewModel : EndpointViewModel<IAdaptiveGridListViewModelParams>, IAdaptiveGridListViewModel
    {
        public const ELayoutMode kDefaultLayoutMode = ELayoutMode.List;

        /// <summary>
        /// Reset before each top-row read in UpdateSnapshot and disposed together with the view
        /// model.
        /// </summary>
        private readonly ResetableCancellationTokenSource tokenSource;
        private readonly ILayoutPreferenceManager layoutPreferenceManager;

        private IDisposable layoutSubscription;
        private IDisposable appPreferenceSubscription;
        private ELayoutMode layoutMode;
        /// <summary>
        /// Mode guessed from the top row of the latest snapshot; it is used only when no per-list
        /// mode is stored and the app preference is Automatic.
        /// </summary>
        private ELayoutMode automaticallyDecidedLayoutMode;
        private EAdaptiveLayoutPreference layoutPreference;

        public AdaptiveGridListViewModel(ILayoutPreferenceManager layoutPreferenceManager = null)
            : base()
        {
            // A caller may pass its own manager; otherwise the one registered with the MvvmCross
            // IoC container is used.
            this.layoutPreferenceManager = layoutPreferenceManager ?? MvvmCross.Mvx.IoCProvider.Resolve<ILayoutPreferenceManager>();

            this.tokenSource = new ResetableCancellationTokenSource();
            this.layoutMode = kDefaultLayoutMode;
            this.automaticallyDecidedLayoutMode = kDefaultLayoutMode;

            this.CommandToggleLayoutMode = new MvxCommand(() =>
            {
                // Flips the current mode: Grid becomes List, and any other value becomes Grid.
                ELayoutMode newLayoutMode = (this.LayoutMode == ELayoutMode.Grid) ? ELayoutMode.List : ELayoutMode.Grid;

                string preferenceId = this.GetPreferenceId();

                // With no Parameters the id is null, so nothing is stored and the toggle has no
                // effect.
                if (!string.IsNullOrEmpty(preferenceId))
                {
                    this.layoutPreferenceManager.SetLayoutModeFor(preferenceId, newLayoutMode);
                }
            });
        }

        public ELayoutMode LayoutMode
        {
            get
            {
                return this.layoutMode;
            }

            private set
            {
                this.SetProperty(ref this.layoutMode, value, nameof(LayoutMode));
            }
        }

        public ESearchBarMode SearchBarMode
        {
            get { return ESearchBarMode.Search; }
        }

        public string SearchBarText
        {
            get
            {
                // The localized placeholder, falling back to "Search", is followed by a space and
                // the endpoint's name.
                return textProvider.Text("Search.SearchBar.Placeholder", "Search") + " " + this.endpoint.Name;
            }
        }

        public virtual EAdaptiveLayoutPreference LayoutSettingsPreference
        {
            get { return this.layoutPreference; }
            private set
            {
                this.SetProperty(ref this.layoutPreference, value, nameof(LayoutSettingsPreference));
            }
        }

        public bool HideLayoutButton
        {
            get
            {
                return this.Parameters.ForceHideLayoutButton;
            }
        }

        public IMvxCommand CommandToggleLayoutMode { get; }

        public override void OnInitialized()
        {
            base.OnInitialized();

            // Both subscriptions are kept so Dispose can end them; DistinctUntilChanged stops a
            // repeated identical app preference from running the update again.
            this.layoutSubscription = this.layoutPreferenceManager.OnPreferenceChanged.Subscribe(this.OnLayoutPreferenceChanged);
            this.appPreferenceSubscription = this.layoutPreferenceManager.AppLayoutPreference.DistinctUntilChanged().Subscribe(this.OnAppPreferenceChanged);
        }

        protected override void UpdateSnapshot(IVirtualSnapshot<IMediaDatum> newSnapshot, IEnumerable<uint> alphamap)
        {
            // The first item is inspected only in Automatic mode and only when a non-empty
            // snapshot arrives; in every other case the snapshot goes straight to the base class.
            bool isAutomaticallyDeciding = this.LayoutSettingsPreference == EAdaptiveLayoutPreference.Automatic;
            bool haveNewSnapshot = newSnapshot?.Snapshot != null;
            bool haveSomethingInIt = haveNewSnapshot && newSnapshot.Count > 0;

            if (isAutomaticallyDeciding && haveNewSnapshot && haveSomethingInIt)
            {
                this.tokenSource.Reset();

                // Reads one item starting at index 0; the base class receives the snapshot only
                // inside this callback, after the guessed mode has been applied.
                newSnapshot.Snapshot.Read(0u, 1, this.tokenSource.Token, frag =>
                {
                    IMediaDatum topRowDatum = frag.Data.FirstOrDefault();
                    this.automaticallyDecidedLayoutMode = (topRowDatum.ContentBestDisplayedInGrid() ? ELayoutMode.Grid : ELayoutMode.List);

                    this.UpdateLayoutMode();

                    base.UpdateSnapshot(newSnapshot, alphamap);
                });
            }
            else
            {
                base.UpdateSnapshot(newSnapshot, alphamap);
            }
        }

        private void OnAppPreferenceChanged(EAdaptiveLayoutPreference preference)
        {
            try
            {
                // Stored before UpdateLayoutMode runs, because UpdateLayoutMode reads
                // LayoutSettingsPreference to choose between the guessed mode and List.
                this.LayoutSettingsPreference = preference;
                this.UpdateLayoutMode();
            }
            catch (Exception e)
            {
                // Failures are logged here so the exception does not reach the observable that
                // delivered the value.
                this.log.With(nameof(AdaptiveGridListViewModel), nameof(OnAppPreferenceChanged))
                    .Write("Failed to react to changes.", e);
            }
        }

        private void OnLayoutPreferenceChanged(string idThatHasChanged)
        {
            try
            {
                // The manager reports changes for every list; changes for any other id are
                // ignored.
                if (idThatHasChanged != this.GetPreferenceId())
                {
                    return;
                }

                this.UpdateLayoutMode();
            }
            catch (Exception e)
            {
                this.log.With(nameof(AdaptiveGridListViewModel), nameof(OnLayoutPreferenceChanged))
                    .Write("Failed to react to changes.", e);
            }
        }

        /// <summary>
        /// Worked cases: a stored Grid for this id gives Grid whatever else holds; no stored mode
        /// with Automatic and a top row suited to a grid gives Grid; no stored mode with any other
        /// preference gives List.
        /// </summary>
        private void UpdateLayoutMode()
        {
            string preferenceId = this.GetPreferenceId();

            // Without an id no preference can be looked up, so LayoutMode keeps its current value.
            if (string.IsNullOrEmpty(preferenceId))
            {
                return;
            }

            var preference = this.layoutPreferenceManager.GetLayoutModeFor(preferenceId);

            if (preference != null) // First check if there is a preference in place for this list
            {
                this.LayoutMode = preference.Value;
            }
            else // Then look at whether we're in automatic mode and use what has been decided, or plain list/grid
            {
                this.LayoutMode = this.LayoutSettingsPreference == EAdaptiveLayoutPreference.Automatic ? this.automaticallyDecidedLayoutMode : ELayoutMode.List;
            }

            // HideLayoutButton is raised again on every evaluation, even though its value comes
            // only from Parameters.
            this.RaisePropertyChanged(nameof(HideLayoutButton));
        }

        /// <summary>
        /// Returns null when Parameters is missing, the endpoint id when there is no Datum, and
        /// otherwise the datum's own id, so a list opened for a datum keeps its layout mode apart
        /// from its endpoint.
        /// </summary>
        private string GetPreferenceId()
        {
            if (this.Parameters == null)
            {
                return null;
            }

            if (this.Datum == null)
            {
                return this.MediaEndpointId;
            }

            return this.Datum.Id;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.tokenSource.Dispose();
                // Null-conditional because OnInitialized may not have run before disposal.
                this.layoutSubscription?.Dispose();
                this.appPreferenceSubscription?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
