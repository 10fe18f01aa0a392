/*
 * Queue group header exposing its offsets as a Range.
 */
using System.Collections.Generic;

namespace bravarex.Core.Queue
{
    public interface IQueueItemHeader
    {   
        global::Core.Common.Support.Range Offsets { get; }
    }
    
}
