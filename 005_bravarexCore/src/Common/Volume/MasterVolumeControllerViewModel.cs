/*
 * Volume controller built with base flags false, true, whose text names the house's current room.
 */
using CyreTro.Os.App;
using MvvmCross;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.ValueConverters.House;

namespace bravarex.Core.Common.Volume
{
	internal class MasterVolumeControllerViewModel : VolumeControllerViewModelBase
	{
		public MasterVolumeControllerViewModel(string roomId) : base(roomId, false, true)
		{
		}

		protected override void UpdateViewModel(AppState state)
		{
			base.UpdateViewModel(state);
			// The name is shown only when a current room is set and listed as available. Otherwise
			// the text is blanked so no stale name remains.
			if (!string.IsNullOrEmpty(state.House.CurrentRoom) && state.House.RoomsAvailable.Contains(state.House.CurrentRoom))
			{
				string roomName = state.House.RoomCache[state.House.CurrentRoom].Name;
				ControllerText = RoomNameValueConverter.ConvertUnboxed(roomName, true, this, Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>());
			}
			else
			{
				ControllerText = string.Empty;
			}
		}
	}
}
