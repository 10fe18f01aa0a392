/*
 * Fullscreen artwork view model exposing artwork URI and title streams plus a dismiss command.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using System.Reactive.Subjects;

namespace bravarex.Core.Artwork
{
    public interface IFullscreenArtworkViewmodel : IBravarexViewModel
    {
        /// <summary>
        /// ISubject is both observer and observable, so the same object both receives and publishes
        /// the values.
        /// </summary>
        ISubject<string> ArtworkUri { get; }
        ISubject<string> Title { get; }

        IMvxCommand CommandDismiss { get; }
    }
}
