/*
 * Handles navigation for the Queue area. Both base constructor arguments evaluate to "Queue".
 * Route and metadata navigation are first offered to the nested action handler, and only when it
 * declines does the base handler resolve the view model. The nested handler changes just one
 * thing: the playlist-selection screen it opens is shown as a modal Queue page sliding up
 * vertically.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using bravarex.Core.Common.ViewModels.Actions;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using MvvmCross.ViewModels;

namespace bravarex.Core.Queue
{
    internal class QueueNavigationHandler : NavigationHandlerBase
    {
        private readonly QueueActionsNavHandler actionNavigationHandler;
        
        public QueueNavigationHandler()
            : base("Queue", nameof(Queue))
        {
            actionNavigationHandler = new QueueActionsNavHandler();
        }
        
        public override IMvxViewModel? GetViewModelForMetadataNavigation([NotNull] string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            // Returning straight away keeps the base handler from building a second view model for
            // a segment the action handler already took.
            if (actionNavigationHandler.TryHandleMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder, out var viewModel))
            {
                return viewModel;
            }
            return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }

        public override IMvxViewModel? GetViewModelForRouteNavigation([NotNull] string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            if (actionNavigationHandler.TryHandleRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder, out var viewModel))
            {
                return viewModel;
            }
            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }

        private class QueueActionsNavHandler : ActionNavigationHandler
        {
            public QueueActionsNavHandler() : base("Queue", "Queue") { }

            /// <summary>
            /// Presents playlist selection modally over the queue, using the cover-vertical
            /// transition, instead of whatever presentation the base class would use.
            /// </summary>
            protected override void ConfigurePlaylistSelectionPresentationBundle(PresentationBundleBuilder builder)
            {
                builder.SetModal("Queue", "Page", "");
                builder.SetModalTransition(Bundle.kModalTransitionCoverVertical);
            }
        }
    }
    
}
