using System;

namespace StreamingService
{
    /// <summary>
    /// A streaming service together with its ownership: whoever creates it disposes it.
    /// </summary>
    public interface IOwnedStreamingService : IStreamingService, IDisposable
    {
    }
}
