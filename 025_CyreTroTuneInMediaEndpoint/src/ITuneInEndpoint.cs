/*
 * Declares the TuneIn endpoint contract: the streaming-service endpoint and folder-provider
 * members, plus an asynchronous radio schedule lookup by id.
 */
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn.MediaEndpoint
{
    public interface ITuneInEndpoint : IStreamingServiceMediaEndpoint, IFolderProvider
    {
        Task<string> GetRadioSchedule(string id, CancellationToken token);
    }
}
