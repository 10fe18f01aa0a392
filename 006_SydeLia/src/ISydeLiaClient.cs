/*
 * Declares a one-off browse and an ongoing listen for cyretro services, plus a way to stop
 * listening.
 */
using System;

namespace SydeLia
{
    public interface ISydeLiaClient
    {  
        IObservable<string> BrowseForCyreTroServicesOnTheDomain();
        IObservable<string> ListenForCyreTroServicesOnDomain();
        void StopListeningForCyreTroServices();
    }
}
