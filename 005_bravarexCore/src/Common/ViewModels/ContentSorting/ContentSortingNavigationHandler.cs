/*
 * Handles sorting-options navigations by parsing the requested sort tag ids, setting up a
 * half-height modal that slides in vertically, and returning a prepared sorting view model. Any
 * other navigation is declined with false so the caller can try another handler. HandlerKey and
 * ModalSource are fixed per instance and passed into the parameters and the modal setup.
 */
using System.Linq;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using MvvmCross.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.ContentSorting
{
    public class ContentSortingNavigationHandler : IContentSortingNavigationHandler
    {
        public ContentSortingNavigationHandler(string handlerKey, string modalSource)
        {
            HandlerKey = handlerKey;
            ModalSource = modalSource;
        }

        public string HandlerKey { get; }
        public string ModalSource { get; }

        public bool TryHandleMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription,
            NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder, out IMvxViewModel viewModelToShow)
        {
            if (navigationInfo.SpecialNavigationType.IsSortingOptions())
            {
                // SnapshotSourceId carries comma-separated tag ids here: "12, 7" gives [12, 7] and
                // null gives an empty array, while an empty or non-numeric entry makes int.Parse
                // throw.
                var sortingOptionTagIds = navigationInfo.SnapshotSourceId?.Split(',')
                                              .Select(x => int.Parse(x.Trim()))
                                              .ToArray() ??
                                          [];

                bundleBuilder.SetModal(ModalSource, "HalfHeight", "");
                bundleBuilder.SetModalTransition("CoverVertical");

                // HandlerKey becomes the parameters' SourceHandler, and the tag id order is kept
                // as the order the options are listed in.
                var contentSortingViewModelParams =
                    new ContentSortingViewModelParams(HandlerKey, fullRouteSegment,
                        navigationInfo.Datum, sortingOptionTagIds);

                Do.Assert(contentSortingViewModelParams != null,
                    "ContentSortingViewModelParams are null. Navigation info was not correctly filled.");

                var vm = new ContentSortingViewModel();
                vm.Prepare(contentSortingViewModelParams);

                viewModelToShow = vm;
                return true;
            }

            // Callers must check the return value, because the out value is null whenever false is
            // returned.
            viewModelToShow = null!;
            return false;
        }
    }
}
