/*
 * Runs a Spotify connect information page with one main button and one help button. Both buttons
 * use this fragment as their click listener, and OnClick tells them apart by view id. When
 * IsSpotifyInstalled changes, UpdateButton relabels the main button. On a click, the same flag is
 * read again to choose between opening the Spotify app and opening its install page. The help
 * button calls SpotifyManager directly and does not go through the view model.
 */
using System;
using System.Collections.Generic;

using Android.OS;
using Android.Views;
using Android.Widget;

using bravarex.Core.Browse.Spotify;
using bravarex.Extensions;

namespace bravarex.Browse
{
    internal class SpotifyConnectView : ViewUtil.BaseFragment<ISpotifyConnectInfoViewModel>, View.IOnClickListener
    {
        private Button openOrGetButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.view_browse_spotify, container, false);

            openOrGetButton = view.FindViewById<Button>(Resource.Id.ButtonOpenGetSpotify);
            openOrGetButton.SetOnClickListener(this);

            view.FindViewById(Resource.Id.ButtonHelp).SetOnClickListener(this);

            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ISpotifyConnectInfoViewModel.IsSpotifyInstalled), UpdateButton);
        }

        private void UpdateButton()
        {
            // The handler can fire before OnCreateView has set the button, so the update is
            // skipped until the button exists.
            if (openOrGetButton != null)
                openOrGetButton.SetText(ViewModel.IsSpotifyInstalled ? Resource.String.spotify_open_connect_page_button : Resource.String.spotify_installation_required_button);
        }

        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.ButtonOpenGetSpotify)
            {
                // The flag is read at click time, so the action follows the view model's current
                // state rather than whatever the label last showed.
                if (ViewModel.IsSpotifyInstalled)
                {
                    ViewModel.CommandOpenSpotifyApp.ExecuteIfAble();
                }
                else
                {
                    ViewModel.CommandOpenSpotifyInstallPage.ExecuteIfAble();
                }
            }
            else if (v.Id == Resource.Id.ButtonHelp)
            {
                // This is a static call and needs no view model.
                SpotifyManager.OpenConnectHelpPage();
            }
        }

        protected override string PageTitle
        {
            get
            {
                return ViewModel.PageTitle;
            }
        }
    }
}
