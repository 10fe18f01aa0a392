/*
 * Carries one usage event through the Redux store as an action, holding the event key and a
 * reference to the caller's property dictionary.
 */
using System.Collections.Generic;
using Redux;

namespace bravarex.Core.Support.Analytics
{
    public struct TrackEvent : IAction
    {
        public TrackEvent(string key, IDictionary<string, string> properties)
        {
            Key = key;
            Properties = properties;
        }

        public string Key { get; private set; }
        public IDictionary<string, string> Properties { get; private set; }
    }
}
