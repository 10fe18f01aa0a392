/*
 * Provides list data for one endpoint: the controller keeps a tag and starts watching for endpoint
 * changes once it is built. Whenever the base class asks for a session controller for an endpoint,
 * it returns a new SessionListController wired with that tag, itself, the locale, the error
 * handler and the thread.
 */
using System;
using bravarex.Core.Common.Snapshots.Sessions;
using meldaTo;
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots.DataControllers
{
    internal class ListDataController : DataController
    {
        private readonly ITag tag;

        public ListDataController(
            string                       id,
            string                       endpointId,
            ILog                         log,
            DataControllerFactory        parent,
            IEndpointAvailabilityManager endpointAvailablityManager,
            ITag                         tag,
            string[]                     locale,
            Action<Exception>            onErrorHandler,
            IWatchableThread             thread)
            : base(id, endpointId, log, parent, endpointAvailablityManager, locale, onErrorHandler, thread)
        {
            this.tag = tag;
            // Called last, after the tag is assigned, so the tag is already set before any session
            // controller can be built from it.
            StartWatchingForEndpointChanges();
        }

        protected override ISessionController CreateSessionController(IProxyMediaEndpoint endpoint)
        {
            return new SessionListController(tag, this, endpoint, Locale, HandleError, Thread);
        }
    }
}
