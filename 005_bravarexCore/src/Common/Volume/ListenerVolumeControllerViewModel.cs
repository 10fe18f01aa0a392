/*
 * Passes the room id with both base flags false and adds no behaviour of its own.
 */
using bravarex.Core.SelectedRoom.Store;

namespace bravarex.Core.Common.Volume
{
    internal class ListenerVolumeControllerViewModel : VolumeControllerViewModelBase
    {
        public ListenerVolumeControllerViewModel(string roomId) : base(roomId, false, false)
        {
        }
    }
}
