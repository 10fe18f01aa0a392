/*
 * Full-screen now-playing page that shows the artwork plus a background copy of it, the track
 * texts and quality, a seek bar with elapsed and total time, shuffle and repeat toggles, transport
 * buttons, volume, an up-next line and an extra notification. OnCreateView caches the widgets and
 * two tint colours in fields, and RegisterPropertyChangeHandlers maps each view-model property to
 * the updater that redraws whatever depends on it. Seeking is a handshake between the three
 * seek-bar callbacks: start tracking sets isSeeking and clears the pending position, user progress
 * changes store the position and preview it in the elapsed label, and stop tracking sends one
 * CommandSeek with that position. While isSeeking is true, playback Seconds updates still change
 * the label but leave the thumb where the user has it.
 */
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using bravarex.Core.ValueConverters;
using bravarex.Extensions;
using bravarex.Navigation;
using bravarex.ViewUtil;
using MvvmCross.Commands;

namespace bravarex.NowPlaying
{
    class NowPlayingView : BaseFragment<bravarex.Core.NowPlaying.ViewModels.INowPlayingViewModel>, View.IOnClickListener, SeekBar.IOnSeekBarChangeListener, IDialogDisplayedContentWithNoHeader
    {
        private ImageView artwork;
        private ImageView hintImage;
        private ImageView backgroundArtwork;
        private AppCompatSeekBar seekBar;
        private TextView titleLabel;
        private TextView secondsLabel;
        private TextView qualityLabel;
        private TextView durationLabel;
        private TextView subtitleLabel;
        private TextView exploreTextButton;
        private ImageButton repeatButton;
        private ImageButton shuffleButton;
        private ImageButton nextButton;
        private ImageButton prevButton;
        private ImageButton playPauseStopButton;
        private Button volumeButton;
        private View upNextContainer;
        private TextView upNextLabel;
        private TextView additionalNotificationLabel;
        /// <summary>
        /// -1 means no user-chosen position is pending; real positions are seconds from 0 upward,
        /// so -1 cannot be mistaken for one.
        /// </summary>
        private int currentSeekbarPosition = -1;
        /// <summary>
        /// Read once in OnCreateView and used to tint the shuffle and repeat buttons: the accent
        /// colour when on, the default colour when off.
        /// </summary>
        private Android.Graphics.Color colourAccent;
        private Android.Graphics.Color colourDefault;
        /// <summary>
        /// True only between OnStartTrackingTouch and OnStopTrackingTouch; while it is set,
        /// playback updates do not move the seek bar thumb.
        /// </summary>
        private bool isSeeking;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            colourAccent = Context.GetColour(Resource.Color.accent_button);
            colourDefault = Context.GetColour(Resource.Color.on_background_light);
            View view = inflater.Inflate(Resource.Layout.nowplaying_view, container, false);

            this.artwork = view.FindViewById<ImageView>(Resource.Id.artwork);
            this.hintImage = view.FindViewById<ImageView>(Resource.Id.hint_image);
            this.backgroundArtwork = view.FindViewById<ImageView>(Resource.Id.artwork_background);
            this.titleLabel = view.FindViewById<TextView>(Resource.Id.label_track_title);
            this.subtitleLabel = view.FindViewById<TextView>(Resource.Id.label_track_source);
            this.qualityLabel = view.FindViewById<TextView>(Resource.Id.label_track_quality);
            this.exploreTextButton = view.FindViewById<TextView>(Resource.Id.button_explore);
            this.seekBar = view.FindViewById<AppCompatSeekBar>(Resource.Id.seek_bar);
            this.secondsLabel = view.FindViewById<TextView>(Resource.Id.label_seconds);
            this.durationLabel = view.FindViewById<TextView>(Resource.Id.label_duration);
            this.shuffleButton = view.FindViewById<ImageButton>(Resource.Id.button_shuffle);
            this.repeatButton = view.FindViewById<ImageButton>(Resource.Id.button_repeat);
            this.nextButton = view.FindViewById<ImageButton>(Resource.Id.button_next);
            this.prevButton = view.FindViewById<ImageButton>(Resource.Id.button_prev);
            this.playPauseStopButton = view.FindViewById<ImageButton>(Resource.Id.button_play);
            this.volumeButton = view.FindViewById<Button>(Resource.Id.button_volume);
            this.upNextContainer = view.FindViewById(Resource.Id.up_next_container);
            this.upNextLabel = view.FindViewById<TextView>(Resource.Id.label_next);
            this.additionalNotificationLabel = view.FindViewById<TextView>(Resource.Id.label_additional_notification);

            // These listeners are set without null checks, so the layout must contain every one of
            // these views.
            this.seekBar.SetOnSeekBarChangeListener(this);
            this.repeatButton.SetOnClickListener(this);
            this.shuffleButton.SetOnClickListener(this);
            this.nextButton.SetOnClickListener(this);
            this.prevButton.SetOnClickListener(this);
            this.playPauseStopButton.SetOnClickListener(this);
            this.volumeButton.SetOnClickListener(this);
            this.exploreTextButton.SetOnClickListener(this);
            this.hintImage.SetOnClickListener(this);
            this.artwork.SetOnClickListener(this);

            // The discover and menu buttons are not kept in fields because no updater changes
            // them; they only feed OnClick.
            View discoverButton = view.FindViewById(Resource.Id.button_discover);
            discoverButton.SetOnClickListener(this);

            View menuButton = view.FindViewById(Resource.Id.btn_actions_menu);
            menuButton.SetOnClickListener(this);

            return view;
        }

        /// <summary>
        /// Subtitle sets the explore button's text, Subtitle2 fills the subtitle label and
        /// Subtitle3 the quality label. The shared updaters read every property they depend on, so
        /// the widget is redrawn the same way whichever of its keys changes.
        /// </summary>
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.ArtworkUri), this.UpdateArtworks);
            propertyChangeHandlers.Add(nameof(ViewModel.Title), this.UpdateTitle);
            propertyChangeHandlers.Add(nameof(ViewModel.Subtitle), this.UpdateExploreButton);
            propertyChangeHandlers.Add(nameof(ViewModel.Subtitle2), this.UpdateSubtitle);
            propertyChangeHandlers.Add(nameof(ViewModel.Seconds), this.UpdateSeconds);
            propertyChangeHandlers.Add(nameof(ViewModel.Duration), this.UpdateDuration);
            propertyChangeHandlers.Add(nameof(ViewModel.Subtitle3), this.UpdateQuality);
            propertyChangeHandlers.Add(nameof(ViewModel.HasHintImage), this.UpdateHint);
            propertyChangeHandlers.Add(nameof(ViewModel.HintImageUrl), this.UpdateHint);
            propertyChangeHandlers.Add(nameof(ViewModel.IsShuffle), this.UpdateShuffle);
            propertyChangeHandlers.Add(nameof(ViewModel.IsRepeat), this.UpdateRepeat);
            propertyChangeHandlers.Add(nameof(ViewModel.CanShuffle), this.UpdateShuffle);
            propertyChangeHandlers.Add(nameof(ViewModel.CanRepeat), this.UpdateRepeat);
            propertyChangeHandlers.Add(nameof(ViewModel.CanNext), this.UpdateNext);
            propertyChangeHandlers.Add(nameof(ViewModel.CanPrev), this.UpdatePrev);
            propertyChangeHandlers.Add(nameof(ViewModel.CanSkip), this.UpdateSkip);
            propertyChangeHandlers.Add(nameof(ViewModel.CanSeek), this.UpdateSeek);
            propertyChangeHandlers.Add(nameof(ViewModel.ShowPlay), this.UpdatePlayPauseStop);
            propertyChangeHandlers.Add(nameof(ViewModel.ShowPause), this.UpdatePlayPauseStop);
            propertyChangeHandlers.Add(nameof(ViewModel.ShowStop), this.UpdatePlayPauseStop);
            propertyChangeHandlers.Add(nameof(ViewModel.Volume), this.UpdateVolume);
            propertyChangeHandlers.Add(nameof(ViewModel.HasVolume), this.UpdateVolume);
            propertyChangeHandlers.Add(nameof(ViewModel.HasNextInformation), this.UpdateUpNext);
            propertyChangeHandlers.Add(nameof(ViewModel.NextTitle), this.UpdateUpNext);
            propertyChangeHandlers.Add(nameof(ViewModel.HasAdditionalNotificationMessage), this.UpdateAdditionalNotification);
            propertyChangeHandlers.Add(nameof(ViewModel.AdditionalNotificationMessage), this.UpdateAdditionalNotification);
        }

        private void UpdateArtworks()
        {
            if(this.artwork != null)
            {
                this.artwork.SetNewImagePath(this.ViewModel.ArtworkUri, false, Resource.Drawable.albumart_fullscreen_placeholder, Resource.Drawable.albumart_fullscreen_placeholder);
            }

            if(this.backgroundArtwork != null)
            {
                // Both image views load the same URI with the same placeholders; only the second
                // argument differs, and it is true only for the background copy.
                this.backgroundArtwork.SetNewImagePath(this.ViewModel.ArtworkUri, true, Resource.Drawable.albumart_fullscreen_placeholder, Resource.Drawable.albumart_fullscreen_placeholder);
			}
        }

        private void UpdateTitle()
        {
            if (this.titleLabel != null)
            {
				this.titleLabel.Text = this.ViewModel.Title;
			}
		}

        private void UpdateExploreButton()
        {
            if (this.exploreTextButton != null)
            {
                this.exploreTextButton.Text = this.ViewModel.Subtitle;
            }
        }

        private void UpdateSubtitle()
        {
            if (this.subtitleLabel != null)
            {
                this.subtitleLabel.Text = this.ViewModel.Subtitle2;
			}
		}

        private void UpdateSeconds()
        {
            this.DoUpdateSeconds(this.ViewModel.Seconds);
        }

        /// <summary>
        /// Serves both playback updates and the user's drag preview: the label always follows
        /// value, but the thumb moves only when no drag is in progress, so a playback tick cannot
        /// pull it away from the user's finger.
        /// </summary>
        private void DoUpdateSeconds(uint value)
        {
            if (this.secondsLabel != null)
            {
                this.secondsLabel.Text = TimeInMinutesAndSecondsValueConverter.Convert(value);
            }

            if(this.seekBar != null && !this.isSeeking)
            {
                this.seekBar.SetProgressCompat((int)value, true);
            }
        }

        /// <summary>
        /// Max is the duration in seconds as an int, the same unit as the progress values, so
        /// Duration 180 gives the thumb a range of 0 to 180 and a seek reports a position in that
        /// range.
        /// </summary>
        private void UpdateDuration()
        {
            if (this.durationLabel != null)
            {
                this.durationLabel.Text = TimeInMinutesAndSecondsValueConverter.Convert(ViewModel.Duration);
            }

            if (this.seekBar != null)
            {
                this.seekBar.Max = (int)this.ViewModel.Duration;
            }
        }

        private void UpdateQuality()
        {
            if (this.qualityLabel != null)
            {
                this.qualityLabel.Text = this.ViewModel.Subtitle3;
            }
        }

        /// <summary>
        /// The hint uses Invisible rather than Gone, so its space stays reserved; when there is no
        /// hint, an empty path is loaded in place of a converted URL.
        /// </summary>
        private void UpdateHint()
        {
            if (this.hintImage != null)
            {
                this.hintImage.Visibility = this.ViewModel.HasHintImage ? ViewStates.Visible : ViewStates.Invisible;

                var url = this.ViewModel.HasHintImage ? MusicSourceImageValueConverter.Convert(this.ViewModel.HintImageUrl, true) : string.Empty;
                this.hintImage.SetNewImagePath(url, false, Resource.Drawable.albumart_fullscreen_placeholder, Resource.Drawable.albumart_fullscreen_placeholder);
            }
        }

        /// <summary>
        /// Tint shows the on/off state and visibility shows whether shuffle is available, so
        /// IsShuffle true with CanShuffle false leaves an accent-tinted button hidden but still
        /// taking up its space.
        /// </summary>
        private void UpdateShuffle()
        {
            if (this.shuffleButton != null)
            {
                var colour = this.ViewModel.IsShuffle ? this.colourAccent : this.colourDefault;
                var colourList = ColorStateList.ValueOf(colour);
                this.shuffleButton.ImageTintList = colourList;
                this.shuffleButton.Visibility = this.ViewModel.CanShuffle ? ViewStates.Visible : ViewStates.Invisible;
            }
        }

		private void UpdateRepeat()
		{
			if (this.repeatButton != null)
			{
				var colour = this.ViewModel.IsRepeat ? this.colourAccent : this.colourDefault;
				var colourList = ColorStateList.ValueOf(colour);
				this.repeatButton.ImageTintList = colourList;
				this.repeatButton.Visibility = this.ViewModel.CanRepeat ? ViewStates.Visible : ViewStates.Invisible;
			}
		}

		/// <summary>
		/// CanSkip is part of both buttons' enable rules, so both are recomputed.
		/// </summary>
		private void UpdateSkip()
		{
			UpdateNext();
			UpdatePrev();
		}

		private void UpdateNext()
		{
			if (this.nextButton != null)
			{
				this.nextButton.Enabled = this.ViewModel.CanSkip && this.ViewModel.CanNext;
			}
		}

		private void UpdatePrev()
		{
			if (this.prevButton != null)
			{
				this.prevButton.Enabled = this.ViewModel.CanSkip && this.ViewModel.CanPrev;
			}
		}

		private void UpdateSeek()
		{
			if(this.seekBar != null)
            {
                this.seekBar.Enabled = this.ViewModel.CanSeek;
			}
        }

        /// <summary>
        /// Each flag is checked on its own rather than in an else chain, so when several are true
        /// the last one in the order play, pause, stop sets the icon; with none true the icon is
        /// unchanged.
        /// </summary>
        private void UpdatePlayPauseStop()
        {
            if (this.playPauseStopButton != null)
            {
                if (this.ViewModel.ShowPlay)
                {
					this.playPauseStopButton.SetImageResource(Resource.Drawable.mobile_play);
                }

                if (this.ViewModel.ShowPause)
                {
					this.playPauseStopButton.SetImageResource(Resource.Drawable.mobile_pause);
                }

                if (this.ViewModel.ShowStop)
                {
					this.playPauseStopButton.SetImageResource(Resource.Drawable.mobile_stop);
                }
			}
        }

        private void UpdateVolume()
        {
            if (this.volumeButton != null)
            {
                this.volumeButton.Text = this.ViewModel.Volume.ToString();
                this.volumeButton.Enabled = this.ViewModel.HasVolume;
			}
        }

        /// <summary>
        /// Container visibility and label text are updated together, so a change to either key
        /// leaves them consistent; the text is set even while the container is hidden.
        /// </summary>
        private void UpdateUpNext()
        {
            if(this.upNextContainer != null)
            {
                this.upNextContainer.Visibility = this.ViewModel.HasNextInformation ? ViewStates.Visible : ViewStates.Invisible;
            }

            if(this.upNextLabel != null)
            {
                this.upNextLabel.Text = this.ViewModel.NextTitle;
            }
        }

        private void UpdateAdditionalNotification()
        {
            if (this.additionalNotificationLabel != null)
            {
                this.additionalNotificationLabel.Text = this.ViewModel.AdditionalNotificationMessage;
                // With no message the label is Gone, so it takes up no space in the layout.
                this.additionalNotificationLabel.Visibility = this.ViewModel.HasAdditionalNotificationMessage ? ViewStates.Visible : ViewStates.Gone;
			}
		}

        /// <summary>
        /// Only user changes are recorded: the SetProgressCompat calls in DoUpdateSeconds arrive
        /// with fromUser false and so are never taken for a seek. Outside a drag a user change is
        /// stored but not previewed in the label.
        /// </summary>
        public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            if(fromUser)
            {
                this.currentSeekbarPosition = progress;

                if (this.isSeeking)
                {
					this.DoUpdateSeconds((uint)this.currentSeekbarPosition);
				}
            }
		}

        /// <summary>
        /// Clearing the position here means a touch that ends without moving the thumb sends no
        /// seek.
        /// </summary>
        public void OnStartTrackingTouch(SeekBar seekBar)
        {
            this.currentSeekbarPosition = -1;
            this.isSeeking = true;
        }

        /// <summary>
        /// isSeeking is cleared so later playback updates move the thumb again; dragging to 90 and
        /// lifting sends CommandSeek with 90, and the pending position then returns to -1.
        /// </summary>
        public void OnStopTrackingTouch(SeekBar seekBar)
        {
            this.isSeeking = false;
            if (this.currentSeekbarPosition != -1)
            {
                this.ViewModel.CommandSeek.ExecuteIfAble(this.currentSeekbarPosition);
            }

            this.currentSeekbarPosition = -1;
        }

		/// <summary>
		/// Dispatches on the clicked view's id; explore and discover both run CommandDiscover, and
		/// any other id is ignored.
		/// </summary>
		public void OnClick(View v)
        {
            switch(v.Id)
            {
                case Resource.Id.button_shuffle:
                    this.ViewModel.CommandToggleShuffle.ExecuteIfAble();
                    break;
				case Resource.Id.button_repeat:
					this.ViewModel.CommandToggleRepeat.ExecuteIfAble();
					break;
				case Resource.Id.button_next:
					this.ViewModel.CommandNext.ExecuteIfAble();
					break;
				case Resource.Id.button_prev:
					this.ViewModel.CommandPrevious.ExecuteIfAble();
					break;
				case Resource.Id.button_play:
					this.ViewModel.CommandPlayBack.ExecuteIfAble();
					break;
				case Resource.Id.button_volume:
					this.ViewModel.CommandShowVolume.ExecuteIfAble();
					break;
				case Resource.Id.button_explore:
				case Resource.Id.button_discover:
					this.ViewModel.CommandDiscover.ExecuteIfAble();
					break;
				case Resource.Id.btn_actions_menu:
					this.ViewModel.CommandShowActions.ExecuteIfAble();
					break;
				case Resource.Id.artwork:
					this.ViewModel.CommandShowArtworkView.ExecuteIfAble();
					break;
                // The hint image opens Spotify when it is installed and otherwise runs the install
                // command.
                case Resource.Id.hint_image:
                    if(bravarex.Core.Browse.Spotify.SpotifyManager.IsSpotifyInstalled())
                    {
                        this.ViewModel.CommandOpenSpotify.ExecuteIfAble();
                    }
                    else
                    {
                        this.ViewModel.CommandInstallSpotify.ExecuteIfAble();
					}
                    break;
			}
		}
	}
}
