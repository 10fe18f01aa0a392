/*
 * Media endpoint that extends both endpoint interfaces and adds a section fetch, which delivers
 * content collection info through a callback; because the locales are params, a caller may pass
 * none.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    public interface ISectionSupportingProxyMediaEndpoint : IProxyMediaEndpoint, IProxyMediaEndpointV1
    {
        void FetchSections(Action<IEnumerable<ContentCollectionInfo>> callback, params string[] alocale);
    }
}
