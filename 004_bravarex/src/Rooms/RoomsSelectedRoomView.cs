using System;
using System.Collections.Generic;
using Android.Views;
using bravarex.Core.House.ViewModels;

namespace bravarex.Rooms
{
    // Page shown when a room is selected: the headers of the room's sources and pins.
    internal class RoomsSelectedRoomView : bravarex.ViewUtil.BaseFragment<IRoomsViewModel>
    {
        private TextView sourcesHeader;
        private TextView pinsHeader;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = new LinearLayout(inflater.Context);
            sourcesHeader = new TextView(inflater.Context);
            pinsHeader = new TextView(inflater.Context);
            view.AddView(sourcesHeader);
            view.AddView(pinsHeader);
            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(IRoomsViewModel.SourcesHeaderText), UpdateSourcesHeader);
            propertyChangeHandlers.Add(nameof(IRoomsViewModel.PinsHeaderText), UpdatePinsHeader);
        }

        private void UpdateSourcesHeader()
        {
            if (sourcesHeader != null)
            {
                sourcesHeader.Text = ViewModel?.SourcesHeaderText;
                sourcesHeader.Visibility = ViewModel?.HasSources == true ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void UpdatePinsHeader()
        {
            if (pinsHeader != null)
            {
                pinsHeader.Text = ViewModel?.PinsHeaderText;
            }
        }
    }
}
