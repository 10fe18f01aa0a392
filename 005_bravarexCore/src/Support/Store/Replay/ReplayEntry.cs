/*
 * One recorded action for the replay log, stamped with its UTC issue time and optionally carrying
 * the resulting state.
 */
using System;
using Newtonsoft.Json;

namespace bravarex.Core.Support.Store.Replay
{
    internal class ReplayEntry
    {
        public ReplayEntry(Redux.IAction action)
        {
            Issued = DateTime.UtcNow;
            Action = action;
        }

        public DateTime Issued { get; private set; }
        
        /// <summary>
        /// Writes the concrete type name with the action so the interface-typed value can be
        /// recreated on reading.
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.All)]
        public Redux.IAction Action { get; private set; }
        
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public AppState ResultingState { get; private set; }
        
        public void SetResultingState(AppState resultingState)
        {
            this.ResultingState = resultingState;
        }
    }
}
