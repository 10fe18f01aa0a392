/*
 * Lets callers watch one endpoint's presence through a handler that receives a presence flag and
 * the endpoint proxy. Subscribing returns an IDisposable handle.
 */
using System;

namespace bravarex.Core.Common
{
    public delegate void EndpointAvailabilityChangeHandler(bool isPresent, CyreTro.Os.App.IProxyMediaEndpoint endpointInstance);

    public interface IEndpointAvailabilityManager
    {
        IDisposable SubscribeForChangesOn(string endpointId, EndpointAvailabilityChangeHandler handler);
    }
}
