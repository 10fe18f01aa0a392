/*
 * One identified analytics sink that accepts a key and string-to-string data.
 */
using System.Collections.Generic;

namespace bravarex.Core.Support.Analytics
{
    public interface ITrackingService
    {
        string Id { get; }
        void Track(string key, IDictionary<string, string> data);
    }
}
