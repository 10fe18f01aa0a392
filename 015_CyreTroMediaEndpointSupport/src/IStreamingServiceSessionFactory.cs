/*
 * Creates a streaming session, handing back the session or an exception through callbacks instead
 * of a return value.
 */
using System;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IStreamingServiceSessionFactory
    {
        void Create(Action<IStreamingServiceSession> aSuccess, Action<Exception> aFailure);
    }
}
