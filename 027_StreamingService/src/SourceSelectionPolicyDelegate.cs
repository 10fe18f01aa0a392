/*
 * Picks one ITopologySource from a list of candidate sources.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace StreamingService
{
    public delegate ITopologySource SourceSelectionPolicyDelegate
    (
        IEnumerable<ITopologySource> sourceList
    );
}
