/*
 * A disposable session listing its capabilities, its sort tags and one item cap shared by sorting
 * and filtering. Sort and Filter each return a bool.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace bravarex.Core.Common.Snapshots.Sessions
{

    public interface ISessionController : IDisposable
    {
        IReadOnlyList<EMediaEndpointSessionCapabilities> Capabilities { get; }

        IReadOnlyList<ITag> SortingOptions { get; }

        int MaxItemCountForSortingAndFiltering { get; }

        void GenerateSnapshot();

        bool Sort(ITag tag);

        bool Filter(string query);
    }

}
