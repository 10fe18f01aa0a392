/*
 * Compact now-playing strip that shows the current title, subtitle, artwork, a progress ticker and
 * the volume, and offers previous, next and play/pause/stop buttons. OnCreateView inflates the
 * layout and caches the child widgets in fields, and the update methods later read those fields.
 * RegisterPropertyChangeHandlers maps each view-model property to the method that redraws the
 * widgets it affects, and several properties share one method where a widget depends on more than
 * one of them. A single OnClick serves the transport buttons, the volume button and the bar
 * itself; any click that is not on one of those buttons opens the full-screen player through
 * OpenFullscreenCommand, which is set from outside this class.
 */
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.Android.Material.ProgressIndicator;
using bravarex.Core.NowPlaying.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using MvvmCross.Commands;

namespace bravarex.NowPlaying
{
    /// <summary>
    /// Register gives the class a fixed Java type name, so Android can refer to it by that name.
    /// </summary>
    [Register("uk.co.peldevio.Peldevio.NowPlayingBar")]
    class NowPlayingBar : BaseFragment<INowPlayingViewModel>, View.IOnClickListener
    {
		private Button volumeButton;
		private TextView titleLabel;
		private TextView subtitleLabel;
		private ImageView artwork;
		private LinearProgressIndicator ticker;
		private ImageButton prevButton;
		private ImageButton nextButton;
		private ImageButton playPauseStopButton;

        /// <summary>
        /// Widget fields stay null until this runs, which is why each updater null-checks its
        /// field; the volume button's listener is set without a check, so the layout must contain
        /// volumeButton.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.nowplaying_bar, container, false);

			this.volumeButton = view.FindViewById<Button>(Resource.Id.volumeButton);
			this.titleLabel = view.FindViewById<TextView>(Resource.Id.titleLabel);
			this.subtitleLabel = view.FindViewById<TextView>(Resource.Id.subtitleLabel);
			this.artwork = view.FindViewById<ImageView>(Resource.Id.albumArt);
			this.ticker = view.FindViewById<LinearProgressIndicator>(Resource.Id.ticker);
			this.prevButton = view.FindViewById<ImageButton>(Resource.Id.btnPrev);
			this.nextButton = view.FindViewById<ImageButton>(Resource.Id.btnNext);
			this.playPauseStopButton = view.FindViewById<ImageButton>(Resource.Id.btnPlayPauseStop);

			this.prevButton?.SetOnClickListener(this);
			this.nextButton?.SetOnClickListener(this);
			this.playPauseStopButton?.SetOnClickListener(this);

			// The root view gets this listener too, so taps on the bar outside the child buttons
			// reach OnClick and count as a full-screen request.
			view.SetOnClickListener(this);
			this.volumeButton.SetOnClickListener(this);

			return view;
        }

        /// <summary>
        /// Run when the bar body is tapped and the view model's ShouldShowFullscreen is true;
        /// nothing in this class assigns it.
        /// </summary>
        public IMvxCommand OpenFullscreenCommand
        {
            get; 
            set;
        }


		/// <summary>
		/// Identifies the clicked button by looking each button id up under v and comparing by
		/// reference: called on a button with its own id, FindViewById returns that button itself,
		/// but called on the root bar it returns a child, which is not v. For example, a tap on the
		/// bar background finds child buttons that never equal v, so the flag stays true and full
		/// screen may open.
		/// </summary>
		public void OnClick(View v)
        {
            var fullscreenAreaClicked = true;

            var fullscreenArea = v.FindViewById<View>(Resource.Id.volumeButton);
            if (fullscreenArea != null && fullscreenArea == v)
            {
                this.ViewModel.CommandShowVolume.ExecuteIfAble();
                fullscreenAreaClicked = false;
            }
            else
            {
                fullscreenArea = v.FindViewById<View>(Resource.Id.btnNext);
                if (fullscreenArea != null && fullscreenArea == v)
                {
					this.ViewModel.CommandNext.ExecuteIfAble();
                    fullscreenAreaClicked = false;
                }
                else
				{
					fullscreenArea = v.FindViewById<View>(Resource.Id.btnPrev);
					if (fullscreenArea != null && fullscreenArea == v)
					{
						this.ViewModel.CommandPrevious.ExecuteIfAble();
                        fullscreenAreaClicked = false;
					}
					else
					{
						fullscreenArea = v.FindViewById<View>(Resource.Id.btnPlayPauseStop);
						if (fullscreenArea != null && fullscreenArea == v)
						{
							this.ViewModel.CommandPlayBack.ExecuteIfAble();
                            fullscreenAreaClicked = false;
						}
                        // Otherwise, fullscreen area is clicked.
					}
				}
            }

            // Full screen also depends on ShouldShowFullscreen, so a tap on the bar body can do
            // nothing.
            if (fullscreenAreaClicked)
            {
                if (this.ViewModel.ShouldShowFullscreen)
                {
					this.OpenFullscreenCommand.ExecuteIfAble();
                }
            }
		}

		/// <summary>
		/// Duration and Seconds share UpdateTicker, Volume and HasVolume share UpdateVolume, and
		/// the three Show flags share UpdatePlayPauseStop, because each of those widgets depends on
		/// every one of its keys. CanSkip refreshes both skip buttons because it is part of both
		/// enable rules.
		/// </summary>
		protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.Title), this.UpdateTitle);
            propertyChangeHandlers.Add(nameof(ViewModel.Subtitle), this.UpdateSubtitle);
			propertyChangeHandlers.Add(nameof(ViewModel.ArtworkUri), UpdateArtwork);

			propertyChangeHandlers.Add(nameof(ViewModel.Duration), this.UpdateTicker);
            propertyChangeHandlers.Add(nameof(ViewModel.Seconds), this.UpdateTicker);
			propertyChangeHandlers.Add(nameof(ViewModel.Volume), this.UpdateVolume);
            propertyChangeHandlers.Add(nameof(ViewModel.HasVolume), this.UpdateVolume);

			propertyChangeHandlers.Add(nameof(ViewModel.CanSkip), this.UpdateNextPrevButtons);
			propertyChangeHandlers.Add(nameof(ViewModel.CanNext), this.UpdateNextButton);
			propertyChangeHandlers.Add(nameof(ViewModel.CanPrev), this.UpdatePrevButton);

			propertyChangeHandlers.Add(nameof(ViewModel.ShowPlay), this.UpdatePlayPauseStop);
			propertyChangeHandlers.Add(nameof(ViewModel.ShowPause), this.UpdatePlayPauseStop);
			propertyChangeHandlers.Add(nameof(ViewModel.ShowStop), this.UpdatePlayPauseStop);
		}
		private void UpdateTitle()
		{
			if (this.titleLabel != null)
			{
				this.titleLabel.Text = this.ViewModel.Title;
			}
		}

		private void UpdateSubtitle()
		{
			if (this.subtitleLabel != null)
			{
				this.subtitleLabel.Text = this.ViewModel.Subtitle;
				// A null or empty subtitle hides the line completely (Gone), which frees its space
				// in the layout.
				var showSubtitle = !string.IsNullOrEmpty(this.ViewModel.Subtitle);
				this.subtitleLabel.Visibility = showSubtitle ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		private void UpdateArtwork()
		{
			if (this.artwork != null)
			{
				this.artwork.SetNewImagePath(this.ViewModel.ArtworkUri, false, Resource.Drawable.albumart_fullscreen_placeholder, Resource.Drawable.albumart_fullscreen_placeholder);

				// If this an icon, tint it and pad it as is recommended by Android guidelines:
				// https://developer.android.com/training/material/theme-custom#download-icons
				if (this.ViewModel.ArtworkUri?.StartsWith("res:Input") == true)
				{
					this.artwork.ImageTintList = AndroidX.Core.Content.ContextCompat.GetColorStateList(this.artwork.Context, Resource.Color.on_background_light);
					// 5 dp is converted to pixels, and the cast to int drops any fraction.
					var paddingInPixels = (int)Context.ConvertDpToPx(5);
					this.artwork.SetPadding(paddingInPixels, paddingInPixels, paddingInPixels, paddingInPixels);
				}
				else
				{
					// Tint and padding are reset because the same ImageView shows each new
					// artwork; without this, icon styling from an earlier item would remain on
					// ordinary album art.
					this.artwork.ImageTintList = null;
					this.artwork.SetPadding(0, 0, 0, 0);
				}
			}
		}

		private void UpdateTicker()
        {
            if (this.ticker != null)
            {
                // Max is set before progress so the new position is measured against the current
                // track length; both values are cast to int, so Duration 245 with Seconds 30 shows
                // the bar about 12% full.
                this.ticker.Max = (int)this.ViewModel.Duration;
                this.ticker.SetProgressCompat((int)this.ViewModel.Seconds, true);
            }
        }

        private void UpdateVolume()
        {
            if (this.volumeButton != null)
            {
                // Volume is shown as its plain number, and the button is disabled when the view
                // model reports no volume control.
                this.volumeButton.Text = this.ViewModel.Volume.ToString();
                this.volumeButton.Enabled = this.ViewModel.HasVolume;
            }
        }

		private void UpdateNextPrevButtons()
		{
			UpdatePrevButton();
			UpdateNextButton();
		}

		private void UpdatePrevButton()
		{
			if (this.prevButton != null)
			{
                // Each skip button needs both the general CanSkip and its own direction flag;
                // CanSkip true with CanPrev false leaves only next enabled.
                this.prevButton.Enabled = this.ViewModel.CanSkip && this.ViewModel.CanPrev;
			}
		}

		private void UpdateNextButton()
		{
			if (this.nextButton != null)
			{
                this.nextButton.Enabled = this.ViewModel.CanSkip && this.ViewModel.CanNext;
			}
		}

		/// <summary>
		/// The flags are checked in the order play, pause, stop and the first true one sets the
		/// icon; if none is true, the icon stays as it was.
		/// </summary>
		private void UpdatePlayPauseStop()
		{
			if (this.playPauseStopButton != null)
            {
                if (this.ViewModel.ShowPlay)
                {
                    this.playPauseStopButton.SetImageResource(Resource.Drawable.mobile_play);
                }
                else if (this.ViewModel.ShowPause)
                {
                    this.playPauseStopButton.SetImageResource(Resource.Drawable.mobile_pause);
                }
                else if (this.ViewModel.ShowStop)
                {
                    this.playPauseStopButton.SetImageResource(Resource.Drawable.mobile_stop);
                }
			}
		}
	}
}
