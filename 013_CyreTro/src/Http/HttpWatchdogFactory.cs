/*
 * Creates HttpWatchdog instances for IHttpWatchdogFactory, passing the URI handler, fail action,
 * period and base path through unchanged.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Http
{
    public class HttpWatchdogFactory : IHttpWatchdogFactory
    {
        public IHttpWatchdog Create(Func<IEnumerable<string>, string> aUriHandler, Action aFailAction, int aPeriod, IEnumerable<string> aPath)
        {
            return new HttpWatchdog(aUriHandler, aFailAction, aPeriod, aPath);
        }
    }
}
