/*
 * Lets search code notify its host that the state, results, searchable endpoint IDs, or the query
 * text and type tag have changed.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace bravarex.Core.Search.ViewModels
{
    internal interface ISearchHost
    {
        void SignalStateChanged();

        void SignalResultsChanged();

        void SignalSearchableEndpointsChanged(IReadOnlyList<string> endpointIds);

        void SignalSearchQueryChanged(string query, ITag type);
    }
}
