/*
 * Three read-only flags that control how track artwork and track numbers are shown.
 */
namespace bravarex.Core.Browse.ViewModels
{

    public interface ITrackViewModel
    {
        bool ShowTrackArtwork { get; }

        bool ShowTrackNumbers { get; }

        bool HideArtworkIfEmpty { get; }
    }

}
