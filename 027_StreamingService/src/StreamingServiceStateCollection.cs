/*
 * Immutable pair holding a streaming-service state and its status message, both set once by the
 * constructor and exposed read-only.
 */
using System;
namespace StreamingService
{
    public class StreamingServiceStateCollection
    {
        public StreamingServiceStateCollection(EStreamingServiceState state, String statusMessage)
        {
            State = state;
            StatusMessage = statusMessage;
        }

        public EStreamingServiceState State { get; }
        public String StatusMessage { get; }
    }
}
