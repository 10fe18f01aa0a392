/*
 * Records a room's source list: whether source control exists, which source id is selected,
 * configured and unconfigured sources, and a count of invisible external sources. The default
 * holds no control, an empty id and empty sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace bravarex.Core.SelectedRoom.Store
{
    public class SelectedRoomSourceState
    {
        public SelectedRoomSourceState()
        {
            HasSourceControl = false;
            SelectedSourceId = string.Empty;
            Configured = System.Array.Empty<SourceState>();
            Unconfigured = System.Array.Empty<SourceState>();
            NumberOfInvisibleExternalSources = 0;
        }

        /// <summary>
        /// The sequences are stored as given without null checks or copying, and they are
        /// enumerated each time AreAllSourcesInvisible is called.
        /// </summary>
        public SelectedRoomSourceState(bool hasSourceControl, 
                                       string selectedSourceId,
                                       IEnumerable<SourceState> configured,
                                       IEnumerable<SourceState> unconfigured,
                                       int numberOfInvisibleSources)
        {
            HasSourceControl = hasSourceControl;
            SelectedSourceId = selectedSourceId;
            Configured = configured;
            Unconfigured = unconfigured;
            NumberOfInvisibleExternalSources = numberOfInvisibleSources;
        }

        public bool HasSourceControl { get; }
        public string SelectedSourceId { get; }
        public IEnumerable<SourceState> Configured { get; }
        public IEnumerable<SourceState> Unconfigured { get; }
        public int NumberOfInvisibleExternalSources { get; }

        public bool AreAllSourcesInvisible()
        {
            // Adding the invisible count to both sides means this holds only when Configured and
            // Unconfigured are both empty. For example, 0+0+3 == 3 is true, while 1+0+3 == 3 is
            // false. The default state returns true.
            return Configured.Count() + Unconfigured.Count() + NumberOfInvisibleExternalSources ==
                   NumberOfInvisibleExternalSources;
        }
    }
}
