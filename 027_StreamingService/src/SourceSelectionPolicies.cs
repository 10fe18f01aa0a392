/*
 * Static policies that each pick one source from a topology source list: the visible playlist or
 * radio source whose name sorts first.
 */
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;

namespace StreamingService
{
    public static class SourceSelectionPolicies
    {
        public static ITopologySource PlaylistSourceRequired(IEnumerable<ITopologySource> sourceList)
        {
            // A null list yields null, the same result as a list with no match.
            if (sourceList == null)
                return null;

            return
                (
                    from source in sourceList
                    where source.Visible && source.IsPlaylistSource()
                    orderby source.Name
                    select source
                ).FirstOrDefault();
        }

        public static ITopologySource RadioSourceRequired(IEnumerable<ITopologySource> sourceList)
        {
            if (sourceList == null)
                return null;

            return
                (
                    from source in sourceList
                    where source.Visible && source.IsRadioSource()
                    orderby source.Name
                    select source
                ).FirstOrDefault();
        }
    }
}
