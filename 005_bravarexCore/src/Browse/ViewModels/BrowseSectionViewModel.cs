/*
 * Shows one section of a media endpoint's browse results and offers a pin command and a "more"
 * command. The parameters carry the section content type. NavigateMore first dispatches an
 * analytics event built by GetMoreEventArgs, then navigates to the full listing. Pin navigates to
 * pin selection. Whether pinning is allowed depends on Datum, the current endpoint and the current
 * room in the store, so the pin command is re-queried whenever endpoint availability changes.
 * Snapshot items are checked for duplicate albums by a nested comparer.
 */
using System;
using System.Collections.Generic;
using Redux;
using bravarex.Core.Common.Snapshots;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Pins;
using bravarex.Core.Support;
using bravarex.Core.Support.Analytics;
using MvvmCross;
using MvvmCross.Commands;
using meldaTo;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
	/// <summary>
	/// Browse endpoint parameters with a section content type added; the content sorting is always
	/// the default option.
	/// </summary>
	internal class BrowseSectionViewModelParams : BrowseEndpointViewModelParams, ISectionViewModelParams
	{
		public ESectionContentType ContentType { get; private set; }

		public BrowseSectionViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title, ESectionContentType contentType, bool hideHeader, IMediaDatum datum, bool showTrackArtwork = true, bool showTrackNumbers = true, bool hideArtworkIfEmpty = false)
			: base(sourceHandler, routeSegment, mediaEndpointId, title, hideHeader, datum, showTrackArtwork, showTrackNumbers, hideArtworkIfEmpty, ContentSorting.EContentSortingOption.Default)
		{
			ContentType = contentType;
		}
	}

	internal class BrowseSectionViewModel : EndpointViewModel<BrowseSectionViewModelParams>, ISectionViewModel
	{
		public BrowseSectionViewModel() : base()
		{
			// Sets the base-class snapshot size limit to 50 for this section.
			SetMaxSnapshotSize(50);

            CommandViewMore = new MvxCommand(NavigateMore);
            // The command can run only when Datum and endpoint are both set and the resolved pins
            // manager allows pinning Datum in the store's current room. If no pins manager
            // resolves, the comparison becomes null == true, so the result is false.
            CommandPin = new MvxCommand(Pin, () =>
            {
                if (Datum == null)
                {
                    return false;
                }

                var pinsManager = Mvx.IoCProvider.Resolve<IPinsManager>();
                return endpoint != null && pinsManager?.CanPin(store.GetState().House.CurrentRoom, Datum) == true;
            });
        }

        public override void OnInitialized()
        {
            base.OnInitialized();
            PageSubtitle = Title;
        }


        public ESectionContentType ContentType => Parameters.ContentType;

        protected override bool SubscribeToRoomChanges => false;

        public IMvxCommand CommandPin { get; }
		public IMvxCommand CommandViewMore { get; }
        public string ViewMoreTitle
        {
            get
            {
                var textProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
				return textProvider.Text("Browse.Section.ViewMore.Title", "More");
			}
        }

        protected override void OnEndpointAvailabilityChanged(bool isAvailable)
        {
            base.OnEndpointAvailabilityChanged(isAvailable);

            // The pin predicate reads endpoint, so the UI must ask again whenever availability
            // changes.
            CommandPin.RaiseCanExecuteChanged();
        }

        internal override ISnapshotWatcher<IMediaDatum> CreateSnapshotWatcher(VirtualSnapshotConfiguration snapshotConfiguration)
        {
            // Duplicate filtering is switched off for this one endpoint id only; every other
            // endpoint filters with AlbumItemComparer.
            var disableSnapshotDuplicateFiltering = MediaEndpointId == "tidalhifi.com";

            var watcher = new DuplicateFilteringSnapshotWatcher(
                CompareSnapshotItems,
                watchableThread,
                UpdateSnapshot,
                CreateDefaultItem,
                snapshotConfiguration,
                disableSnapshotDuplicateFiltering,
                new AlbumItemComparer()
            );

            return watcher;
        }

		private void NavigateMore()
		{
			try
			{
                // The analytics event is dispatched before navigating, so it is recorded even if
                // NavigateInto then throws. Every exception is logged and swallowed, so running
                // the command never throws.
                var eventArgs = this.GetMoreEventArgs(store, MediaEndpointId, ENavigateMoreType.Browse);
				store.Dispatch(new TrackEvent("Browse", eventArgs));

				var more = new NavigateMoreInformation(ENavigateMoreType.Browse, MediaEndpointId, PageSubtitle, Datum, uint.MaxValue, null, uint.MaxValue, CurrentContentSortOption);

				NavigationService.NavigateInto(SourceHandler, more);
			}
			catch (ArgumentException e)
			{
				log.With(nameof(BrowseSectionViewModel), nameof(NavigateMore)).Write("Failed to create information required for 'More' browse", e);
			}
			catch (Exception e)
			{
                log.With(nameof(BrowseSectionViewModel), nameof(NavigateMore)).Write("Failed:", e);
            }
		}

        private void Pin()
		{
			var metadata = NavigateMetadataInformation.ShowPinSelection(MediaEndpointId, Datum);
			NavigationService.NavigateInto(SourceHandler, metadata);
		}

		/// <summary>
		/// Treats two items as the same album when their Published and Tracks tag values both
		/// match, with a missing tag counting as an empty string. The hash uses only the
		/// lower-cased title, so "Blue" and "BLUE" hash alike. A null item or an item with no title
		/// hashes to 0.
		/// </summary>
		private class AlbumItemComparer : IEqualityComparer<IMediaDatum>
		{
			private readonly ITagManager tagManager = new TagManager();

			public bool Equals(IMediaDatum x, IMediaDatum y)
			{
				var xPublished = x[tagManager.Audio.Published]?.Value ?? string.Empty;
				var yPublished = y[tagManager.Audio.Published]?.Value ?? string.Empty;

				var xTracks = x[tagManager.Audio.Tracks]?.Value ?? string.Empty;
				var yTracks = y[tagManager.Audio.Tracks]?.Value ?? string.Empty;

				return (xPublished == yPublished) && (xTracks == yTracks);
			}

			public int GetHashCode(IMediaDatum obj)
			{
				if (obj == null)
					return 0;

				var title = obj[tagManager.Audio.Title]?.Value ?? string.Empty;
				if (string.IsNullOrEmpty(title))
					return 0; // In case of `Empty album` e.g. Tidal local album - Local library

				var hashcode = title.ToLowerInvariant().GetHashCode();

				return hashcode;
			}
		}
	}

	internal static class ISectionViewModelExtensions
	{
		/// <summary>
		/// Builds the analytics payload for a "more" navigation. For example, with subtype Foo and
		/// moreType Browse it holds MoreSectionType=Browse, MoreSectionContentType set to the view
		/// model's content type, MoreSectionService=Foo and MoreFooServiceSectionType=Browse. The
		/// endpoint type returned by the lookup is not used.
		/// </summary>
		public static Dictionary<string, string> GetMoreEventArgs(this ISectionViewModel vm, IStore<AppState> store, string mediaEndpointId, ENavigateMoreType moreType)
		{
			var (type, subType) = store.GetState().Browse.GetEndpointTypesFromId(mediaEndpointId);
			var moreEndpointType = subType.ToString();
			var section = moreType.ToString();
			var sectionServiceKey = $"More{moreEndpointType}ServiceSectionType";
			return new Dictionary<string, string>()
			{
				{ "MoreSectionType", section },
				{ "MoreSectionContentType", vm.ContentType.ToString() },
				{ "MoreSectionService", moreEndpointType},
				{ sectionServiceKey, section }
			};
		}
	}
}
