using System;

namespace bravarex.Core.Common
{
    /// <summary>
    /// The availability manager as its owner sees it: the owner also disposes it.
    /// </summary>
    internal interface IOwnedEndpointAvailablityManager : IEndpointAvailabilityManager, IDisposable
    {
    }
}
