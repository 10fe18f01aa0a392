/*
 * Analytics gateway: switches tracking on or off and sends data as keyed strings.
 */
using System.Collections.Generic;

namespace bravarex.Core.Support.Analytics
{
    public interface ITrackingManager
    {
        void SetTrackingEnabled(bool enabled);

        void Track(string key, IDictionary<string, string> data);
    }
}
