/*
 * Passes the room id and flags true, false to the shared volume controller base.
 */
namespace bravarex.Core.Common.Volume
{
	internal class CurrentRoomVolumeControllerViewModel : VolumeControllerViewModelBase
	{
		public CurrentRoomVolumeControllerViewModel(string roomId) : base(roomId, true, false)
		{
		}
	}
}
