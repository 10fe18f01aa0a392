/*
 * Backs an artist page built on sectioned browsing: it exposes the artist's favourite state with a
 * toggle command and removes sections whose state becomes Empty. Favourite changes arrive as a
 * manager event and are forwarded as a PropertyChanged for IsFavourited, while the command
 * dispatches actions to the store instead of calling the manager. Each section gets a state
 * subscription that is stored in a dictionary keyed by the section; it is added in
 * OnSectionsChanged and disposed when the section leaves or when the view model is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using StreamingService;
using MvvmCross;
using CyreTro.Os.App;
using bravarex.Core.Browse.Store;
using bravarex.Core.Support.Extensions;
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Core.Common.Snapshots;

namespace bravarex.Core.Browse.ViewModels
{
    public class ArtistViewModel : BrowseSectionedViewModel, IArtistViewModel
    {
        private readonly IMediaEndpointFavouritesManager favouritesManager;
        private readonly Dictionary<ISectionViewModel, IDisposable> sectionWatchers;

        public IMvxCommand CommandFavourite { get; }

        public ArtistViewModel()
        {
            this.sectionWatchers = new Dictionary<ISectionViewModel, IDisposable>();

            this.favouritesManager = Mvx.IoCProvider.Resolve<IMediaEndpointFavouritesManager>();
            // Unsubscribed in Dispose so the manager holds no reference to a disposed view model.
            this.favouritesManager.EventFavouritesChanged += this.WhenFavouritesChange;

            // Dispatches Unfavourite when the artist is already favourited and Favourite
            // otherwise, each with a one-element array holding Datum; CanExecute asks the manager.
            CommandFavourite = new MvxCommand(() =>
            {
                if (this.IsFavourited)
                {
                    this.store.Dispatch(new MediaEndpointUnfavourite(new IMediaDatum[] { this.Datum }));
                }
                else
                {
                    this.store.Dispatch(new MediaEndpointFavourite(new IMediaDatum[] { this.Datum }));
                }
            },
            () => this.favouritesManager.CanFavourite(this.Datum));
        }

        private void WhenFavouritesChange(object s, EventArgs e)
        {
            this.RaisePropertyChanged(nameof(IsFavourited));
        }

        public bool HasBiography
        {
            get
            {
                // True only when the datum has a biography tag with a non-null value.
                return this.Datum[tagManager.Audio.ArtistBiographyContent]?.Value != null;
            }
        }

        public bool IsFavourited
        {
            get { return this.favouritesManager.IsFavourited(this.Datum); }
        }

        protected override void OnSectionsChanged(IReadOnlyList<ISectionViewModel> outgoingSections, IReadOnlyList<ISectionViewModel> incomingSections)
        {
            // Outgoing watchers are cleared first, so a section present in both lists can be
            // watched again without failing the assert below.
            this.ClearSectionWatchers(outgoingSections);

            foreach (ISectionViewModel section in incomingSections)
            {
                // Each section must have at most one watcher at a time.
                Do.Assert(!this.sectionWatchers.ContainsKey(section));

                IDisposable watcher = section.ObservableState.Subscribe(state =>
                {
                    this.OnSectionStateChanged(section, state);
                });

                this.sectionWatchers.Add(section, watcher);
            }
        }

        private void ClearSectionWatchers(IReadOnlyList<ISectionViewModel> sections)
        {
            foreach (ISectionViewModel section in sections)
            {
                if (this.sectionWatchers.TryGetValue(section, out var watcher))
                {
                    watcher.Dispose();
                    this.sectionWatchers.Remove(section);
                }
            }
        }

        private void OnSectionStateChanged(ISectionViewModel section, EEndpointViewModelState state)
        {
            // Only the Empty state has an effect; every other state is ignored.
            if (state != EEndpointViewModelState.Empty)
            {
                return;
            }

            if (section != null)
            {
                bool sectionIsFromDeezer = section.Datum.IsFromDeezer();
                bool sectionIsAMix = section.Datum.IsMix();
                var sectionUri = section.Datum[tagManager.Audio.Uri]?.Value;

                bool mixRefreshable = !String.IsNullOrEmpty(sectionUri);
                 
                // An empty section whose datum passes IsFromDeezer and IsMix and has a non-empty
                // Uri adds that Uri to the artist's datum under the Mix tag before the section is
                // removed.
                if (sectionIsFromDeezer && sectionIsAMix && mixRefreshable)
                {
                    var mediaDictionary = Datum as MediaDatum;
                    mediaDictionary.Add(tagManager.Audio.Mix, sectionUri, false);
                }
            }

            // The section is removed on the main thread, whatever thread delivered the state
            // notification.
            this.InvokeOnMainThread(() => this.RemoveSection(section));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.favouritesManager.EventFavouritesChanged -= this.WhenFavouritesChange;
                // The keys are copied because ClearSectionWatchers removes entries, and changing a
                // Dictionary while enumerating its Keys throws.
                this.ClearSectionWatchers(this.sectionWatchers.Keys.ToArray());
            }

            base.Dispose(disposing);
        }

        protected override void UpdateSnapshot(IVirtualSnapshot<IMediaDatum> snapshot, IEnumerable<uint> alphamap)
        {
            base.UpdateSnapshot(snapshot, alphamap);
            // Raised after every snapshot so that bindings built on Datum, such as HasBiography,
            // are refreshed.
            this.RaisePropertyChanged(nameof(Datum));
        }
    }
}
