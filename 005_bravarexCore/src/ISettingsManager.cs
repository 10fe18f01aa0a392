/*
 * Settings manager that subscribes to the app store and records subnet and IP choices.
 */
using System.Collections.Generic;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core
{
    public interface ISettingsManager
    {
        void Subscribe(IStore<AppState> store);

        void SetSubnets(IEnumerable<ISubnet> subnets);

        void SetPreferred(uint subnet);

        void SetIPAddress(uint ipAddress);

        /// <summary>
        /// Unlike the other setters it returns a bool, reporting whether setting the current subnet
        /// took effect.
        /// </summary>
        bool SetCurrent(uint subnet);
    }
}
