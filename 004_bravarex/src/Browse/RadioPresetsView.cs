/*
 * Lists the radio presets of a source in a grid below a header that names the source and provider,
 * with a loading spinner and a message label for the other states. RadioPresetsView builds a
 * ConcatAdapter from a header adapter and the preset adapter, and it wires the play and pin
 * commands once the view exists. View model property changes update the header row, the preset
 * collection, the message text, and which of list, spinner or label is visible. Each preset row
 * sends taps on its action button to the pin command and all other taps to the base item-click
 * handling.
 */
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Browse.RadioPresets.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using Android.Widget;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;
using MvvmCross.Commands;
using System;
using System.Collections.Generic;

namespace bravarex.Browse
{
    class RadioPresetsHeaderAdapter : RecyclerViewHeaderAdatper
    {
        public RadioPresetsHeaderAdapter(Android.Views.LayoutInflater inflater, Action<View> headerUpdateCallback)
            : base(inflater, headerUpdateCallback)
        {

        }

        protected override int HeaderLayoutId => Resource.Layout.RadioPresetsHeader;
    }

    /// <summary>
    /// Preset adapter in which each row shows title, bitrate and artwork, and clicks on both the
    /// row and its action button are routed through this adapter.
    /// </summary>
    class RadioPresetsContentAdatper : PeldevioRecyclerViewAdapter<IRadioPreset>
    {
        public IMvxCommand<IRadioPreset> OnPinButtonPressedCommand { get; set; }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.RadioPresetItem, parent, false);

            // The row and its action button share this adapter as their listener, and OnItemClick
            // tells them apart by view id.
            view.SetOnClickListener(this);

            view.FindViewById(Resource.Id.action_button).SetOnClickListener(this);

            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = GetItemAt(position);

            if (holder.ItemView is View view)
            {
                BindItem(view, item);
            }
        }

        private void BindItem(View view, IRadioPreset item)
        {
            if (view.FindViewById<TextView>(Resource.Id.title) is TextView titleView)
            {
                titleView.Text = item.Title;
            }

            if (view.FindViewById<TextView>(Resource.Id.bitrate) is TextView bitrateView)
            {
                bitrateView.Text = item.Bitrate;
            }

            if (view.FindViewById<ImageView>(Resource.Id.artwork_image) is ImageView artworkView)
            {
                artworkView.SetNewImagePath(item.ArtworkUri, false, Resource.Drawable.default_album_art, Resource.Drawable.default_album_art);
            }
        }

        protected override void OnItemClick(int position, View view, IRadioPreset item)
        {
            // The action button pins the preset. Any other click in the row falls through to the
            // base handling, and RadioPresetsView sets OnItemClickCommand to the play command.
            if (view.Id == Resource.Id.action_button)
            {
                OnPinButtonPressedCommand?.ExecuteIfAble(item);
            }
            else
            {
                base.OnItemClick(position, view, item);
            }
        }

    }

    class RadioPresetsView : BaseFragment<IRadioPresetsViewModel>
    {
        private View loadingSpinner;
        private TextView messageLabel;
        private RecyclerView recycler;
        private RadioPresetsHeaderAdapter headerAdapter;
        private RadioPresetsContentAdatper contentAdapter;

        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.RadioPresetsView, container, false);

            recycler = view.FindViewById<RecyclerView>(Resource.Id.recycler);
            messageLabel = view.FindViewById<TextView>(Resource.Id.messageLabel);
            loadingSpinner = view.FindViewById(Resource.Id.loadingSpinner);

            // The ??= keeps the adapters across view recreation, while the view references above
            // are looked up again each time.
            headerAdapter ??= new RadioPresetsHeaderAdapter(inflater, UpdateHeader);
            
            contentAdapter ??= new RadioPresetsContentAdatper();

            recycler.SetAdapter(new ConcatAdapter(headerAdapter, contentAdapter));

            var layoutManager = new GridWithHeaderLayoutManager(Context, Resources.GetInteger(Resource.Integer.grid_column_count))
            {
                ShowHeader = true
            };

            recycler.SetLayoutManager(layoutManager);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Commands are assigned after base.OnViewCreated. ViewModel is used here without a
            // null check, so it must already be set at this point.
            contentAdapter.OnItemClickCommand = ViewModel.CommandPlay;
            contentAdapter.OnPinButtonPressedCommand = ViewModel.CommandPinPreset;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            // Source and provider changes both just rebind the header row, while the error text,
            // state and presets each have their own handler.
            propertyChangeHandlers.Add(nameof(ViewModel.SourceName), RequestHeaderUpdate);
            propertyChangeHandlers.Add(nameof(ViewModel.ProviderName), RequestHeaderUpdate);
            propertyChangeHandlers.Add(nameof(ViewModel.ErrorMessageText), UpdateMessageText);
            propertyChangeHandlers.Add(nameof(ViewModel.ViewModelState), UpdateOnStateChange);
            propertyChangeHandlers.Add(nameof(ViewModel.RadioPresets), UpdateAdapter);
        }

        private void RequestHeaderUpdate()
        {
            if (headerAdapter is not null)
            {
                // Position 0 is the header row within the header adapter, and marking it changed
                // asks the RecyclerView to rebind it.
                headerAdapter.NotifyItemChanged(0);
            }
        }

        private void UpdateAdapter()
        {
            if (contentAdapter is not null)
            {
                contentAdapter.Collection = ViewModel.RadioPresets;
            }
        }

        private void UpdateHeader(View headerView)
        {
            if (headerView.FindViewById<TextView>(Resource.Id.source) is TextView sourceLabel)
            {
                sourceLabel.Text = ViewModel.SourceName;
            }

            if (headerView.FindViewById<TextView>(Resource.Id.provider) is TextView providerLabel)
            {
                providerLabel.Text = ViewModel.ProviderName;
            }
        }

        private void UpdateMessageText()
        {
            if (messageLabel is not null)
            {
                // The text follows ViewModelState rather than ErrorMessageText itself. Error and
                // NoNetwork get their own strings, and every other state, Loading included, shows
                // the loading string.
                messageLabel.SetText(ViewModel.ViewModelState switch
                {
                    ERadioPresetViewModelState.Error => Resource.String.message_error_loading_radio,
                    ERadioPresetViewModelState.NoNetwork => Resource.String.message_no_netowrk_connection,
                    _ => Resource.String.message_loading,
                });
            }
        }

        private void UpdateOnStateChange()
        {
            if (messageLabel is not null)
            {
                // Error, NoNetwork, PresetsAvailable and Loading each make exactly one of the
                // three views visible. For example, Loading shows only the spinner, while any
                // state outside these four hides all three.
                var showTextMessage = ViewModel.ViewModelState == ERadioPresetViewModelState.Error || ViewModel.ViewModelState == ERadioPresetViewModelState.NoNetwork;
                messageLabel.Visibility = showTextMessage ? ViewStates.Visible : ViewStates.Gone;
            }

            if (recycler is not null)
            {
                recycler.Visibility = ViewModel.ViewModelState == ERadioPresetViewModelState.PresetsAvailable ? ViewStates.Visible : ViewStates.Gone;
            }

            if (loadingSpinner is not null)
            {
                loadingSpinner.Visibility = ViewModel.ViewModelState == ERadioPresetViewModelState.Loading ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        protected override string PageTitle => ViewModel.PageTitle;
    }
}
