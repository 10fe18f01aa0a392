/*
 * Display data for one source: ids for the source and its room, names, artwork, a Selected flag
 * and a CommandPin; none of it is settable.
 */
using MvvmCross.Commands;

namespace bravarex.Core.Device.ViewModels.Sources
{
    public interface ISourceViewModel
    {
        string Id { get; }

        string RoomId { get; }
        
        string Name { get; }

        string SystemName { get; }

        string Artwork { get; }

        bool Selected { get; }

        IMvxCommand CommandPin { get; }
    }
}
