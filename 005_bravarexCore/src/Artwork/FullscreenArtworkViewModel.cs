/*
 * Presents one media item's artwork full screen, exposing its high-resolution artwork URI and
 * display title as subjects, plus a command that dismisses the view.
 */
using Core.Common.Notifications;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Support.Extensions;
using bravarex.Core.ValueConverters.MediaMetadata;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using System;
using System.Reactive.Subjects;

namespace bravarex.Core.Artwork
{
    public class FullscreenArtworkViewModel : BravarexViewModelBase<FullscreenArtworkViewModelParams>, IFullscreenArtworkViewmodel
    {
        private readonly ITagManager tagManager = new TagManager();

        /// <summary>
        /// Parameterless constructor provided to please MVVM Cross
        /// </summary>
        public FullscreenArtworkViewModel() : base()
        {
            // Dismissing navigates to the root of this view model's source handler. The command is
            // disabled while a navigation is already in progress.
            CommandDismiss = new MvxCommand(() => NavigationService.NavigateRoot(SourceHandler),
                ()=>!NavigationService.IsNavigating);
        }

        /// <summary>
        /// Instance Members
        /// </summary>
        public IMediaMetadata Metadata => Parameters.Metadata;

        public ISubject<string> ArtworkUri { get; private set; }
        public ISubject<string> Title { get; private set; }

        public IMvxCommand CommandDismiss { get; private set; }

        public override void OnInitialized()
        {
            // Both subjects are null until this runs. As BehaviorSubjects they replay their
            // current value to each later subscriber, and a null Metadata gives empty strings for
            // both.
            ArtworkUri = new BehaviorSubject<string>(Metadata != null ? Metadata.GetHighResArtworkUri() : string.Empty);
            Title = new BehaviorSubject<string>(Metadata != null ? MediaMetadataTitleValueConverter.Convert(Metadata, tagManager) : string.Empty);
        }
    }
}
