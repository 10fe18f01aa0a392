/*
 * Carries navigation parameters for the room system info screen. The source handler and route
 * segment go to the base class, and the device MAC address is exposed as SystemUdn.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.House.Store;
using bravarex.Core.Navigation;
using MvvmCross;
using meldaTo;
using CyreTro.Net.Core;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.House.ViewModels.RoomInfo
{
    public class RoomSystemInfoViewModelParams : BravarexViewModelParams, IRoomSystemInfoViewModelParams
    {
        public RoomSystemInfoViewModelParams(string sourceHandler, string routeSegment, string deviceMacAddress)
            : base(sourceHandler, routeSegment)
        {
            SystemUdn = deviceMacAddress;
        }

        /// <inheritdoc/>
        public string SystemUdn { get; }
    }
}
