/*
 * View model for one browse section on an endpoint's root. It exposes the section's content type
 * from its parameters and provides two commands. The "view more" command records a Browse
 * analytics event and navigates into a list of the section's tag. The pin command opens pin
 * selection for a datum built from the section. The pin command is enabled only when the
 * endpoint's root-pin helper accepts the section tag, and that check runs again whenever endpoint
 * availability changes. The constructor sets the maximum snapshot size to 50.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Navigation;
using bravarex.Core.Pins.RootPins;
using bravarex.Core.Support.Analytics;
using MvvmCross;
using MvvmCross.Commands;
using meldaTo;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    class RootSectionViewModel : EndpointViewModel<RootSectionViewModelParams>, ISectionViewModel
    {
        public ESectionContentType ContentType => Parameters.ContentType;
        public IMvxCommand CommandPin { get; private set; }
        public IMvxCommand CommandViewMore { get; private set; }

        protected override bool SubscribeToRoomChanges => false;

        public RootSectionViewModel()
            : base()
        {
            SetMaxSnapshotSize(50);

            CommandViewMore = new MvxCommand(NavigateMore);
            // The can-execute predicate is evaluated lazily; OnEndpointAvailabilityChanged calls
            // RaiseCanExecuteChanged so bound controls query it again.
            CommandPin = new MvxCommand(Pin, () => EndpointSectionIsPinnable());
        }

        public override void OnInitialized()
        {
            base.OnInitialized();
            // Copied after base initialisation; NavigateMore later passes PageSubtitle, not Title,
            // as the title of the list it opens.
            PageSubtitle = Title;
        }

        /// <summary>
        /// Item2 of GetEndpointTypes is the sub-type used to find a root-pins helper. The section
        /// is pinnable only when that sub-type supports root pins and its helper accepts
        /// ListTag.Id; every other case returns false.
        /// </summary>
        bool EndpointSectionIsPinnable()
        {
            var endpointTypes = GetEndpointTypes();
            EMediaEndpointSubType endpointType = endpointTypes.Item2;

            if (RootPinsManager.EndpointSupportsRootPins(endpointType))
            {
                bool canPin = RootPinsManager.GetRootPinsHelper(endpointType).IsSectionTagPinnable(ListTag.Id);
                if (canPin)
                {
                    return true;
                }
            }
            return false;
        }

        public string ViewMoreTitle
        {
            get
            {
                return Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("Browse.Section.ViewMore.Title", "More");
            }
        }

        protected override void OnEndpointAvailabilityChanged(bool isAvailable)
        {
            base.OnEndpointAvailabilityChanged(isAvailable);
            CommandPin.RaiseCanExecuteChanged();
        }

        void NavigateMore()
        {
            try
            {
                // Stays null unless the section is pinnable, so the list opened below receives a
                // datum only when it can be pinned from there.
                IMediaDatum pinnableParent = null;
                var endpointTypes = GetEndpointTypes();
                var endpointType = endpointTypes.Item2;
                if (RootPinsManager.EndpointSupportsRootPins(endpointType))
                {
                    var rootPinsHelper = RootPinsManager.GetRootPinsHelper(endpointType);
                    if (rootPinsHelper.IsSectionTagPinnable(ListTag.Id))
                    {
                        pinnableParent = rootPinsHelper.BuildPinnableRootSectionDatum(ListTag.Id, Title, endpoint.Udn, MediaEndpointId);
                    }
                }
                // The analytics event is dispatched before the navigation information is built, so
                // a failure while building it still leaves the event tracked.
                var eventInfo = this.GetMoreEventArgs(store, MediaEndpointId, ENavigateMoreType.List);
                store.Dispatch(new TrackEvent("Browse", eventInfo));

                NavigateMoreInformation navigateMoreInformation = new NavigateMoreInformation(
                    ENavigateMoreType.List,
                    MediaEndpointId,
                    title: PageSubtitle,
                    datum: pinnableParent,
                    tagId: ListTag.Id,
                    contentSortingOption: CurrentContentSortOption);

                // Exceptions are caught and logged below rather than rethrown, so executing the
                // command never throws into the view.
                NavigationService.NavigateInto(SourceHandler, navigateMoreInformation);
            }
            catch (ArgumentException argEx)
            {
                log.With("ListSectionViewModel", "NavigateMore").Write("Failed to create information required for 'More' browse", argEx);
            }
            catch (Exception ex)
            {
                log.With("ListSectionViewModel", "NavigateMore").Write("Failed:", ex);
            }
        }

        void Pin()
        {
            // No root-pins support check is made here; it relies on CommandPin's can-execute
            // predicate having already confirmed that a helper exists and accepts ListTag.Id.
            IMediaDatum parent = RootPinsManager.GetRootPinsHelper(GetEndpointTypes().Item2).BuildPinnableRootSectionDatum(ListTag.Id, Title, endpoint?.Udn, MediaEndpointId);
            NavigateMetadataInformation navigateMetadataInformation = NavigateMetadataInformation.ShowPinSelection(MediaEndpointId, parent);
            NavigationService.NavigateInto(SourceHandler, navigateMetadataInformation);
        }
    }
}
