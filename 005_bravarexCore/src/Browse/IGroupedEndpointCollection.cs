/*
 * Read-only, grouped view of endpoints for display.
 */
using bravarex.Core.Browse.ViewModels.MediaEndpointCells;
using System;
using System.Collections.Generic;

namespace bravarex.Core.Browse
{
    public interface IGroupedEndpointCollection
    {
        /// <summary>
        /// Groups and cell view models are exposed as separate lists, and changes are pushed
        /// through an observable of change arguments.
        /// </summary>
        IReadOnlyList<EndpointGroup> Groups { get; }
        IReadOnlyList<IMediaEndpointCellViewModel> ViewModels { get; }
        IObservable<GroupedEndpointCollectionChangedEventArgs> OnCollectionChanged { get; }
    }
}
