/*
 * Edits a device's sources in a list whose rows each bind to one source's own view model, with a
 * single Save for all of them. Edits happen inside those row view models, which the fragment does
 * not follow, so Save's enabled state tracks CommandSave.CanExecuteChanged instead, subscribed
 * from OnViewCreated until OnDestroyView. Changes of the view model's Sources refill the adapter,
 * and changes of StateMessage update the message text. Each row holder writes its field and switch
 * to its source and follows the source back only where values differ.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Configuration.DeviceConfiguration.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Configuration
{
    /// <summary>
    /// Lists a device's sources, each with its name and whether it is shown, and saves the changes
    /// of all of them at once.
    /// </summary>
    internal class SourceConfigurationView : BaseFragment<ISourceConfigurationViewModel>, View.IOnClickListener, IDialogDisplayedContent
    {
        private SourceAdapter adapter;
        private TextView stateMessage;
        private View saveButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_configure_sources, container, false);

            // The adapter is kept across view recreation, as the other lists do.
            adapter ??= new SourceAdapter();
            var list = view.FindViewById<RecyclerView>(Resource.Id.configuration_sources_list);
            // A vertical list that is not reversed.
            list.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            list.SetAdapter(adapter);

            stateMessage = view.FindViewById<TextView>(Resource.Id.configuration_state_message);
            saveButton = view.FindViewById(Resource.Id.configuration_save_button);
            saveButton.SetOnClickListener(this);

            return view;
        }

        // Save is offered only when the view model would save: its command tells when a source's edit changes that.
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The handler is added for each new view and removed in OnDestroyView, so recreating
            // the view does not stack handlers.
            ViewModel.CommandSave.CanExecuteChanged += UpdateSaveButton;
            // One direct call sets the button for the current state; the handler ignores both
            // arguments.
            UpdateSaveButton(null, EventArgs.Empty);
        }

        public override void OnDestroyView()
        {
            // Left attached, the handler would keep writing to the button of a destroyed view.
            ViewModel.CommandSave.CanExecuteChanged -= UpdateSaveButton;
            base.OnDestroyView();
        }

        private void UpdateSaveButton(object sender, EventArgs e) => saveButton.Enabled = ViewModel.CommandSave.CanExecute();

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.Sources), UpdateSources);
            propertyChangeHandlers.Add(nameof(ViewModel.StateMessage), UpdateStateMessage);
        }

        public void OnClick(View v)
        {
            // Only the Save button has this listener; the id check ignores anything else.
            if (v.Id == Resource.Id.configuration_save_button)
            {
                ViewModel.CommandSave.ExecuteIfAble();
            }
        }

        private void UpdateSources()
        {
            // Before the first view exists there is no adapter, so a Sources change is skipped.
            if (adapter != null)
            {
                adapter.Collection = ViewModel.Sources;
            }
        }

        private void UpdateStateMessage()
        {
            if (stateMessage != null)
            {
                stateMessage.Text = ViewModel.StateMessage;
            }
        }

        public string DialogTitle => ViewModel?.PageTitle;

        /// <summary>
        /// Closing the dialog runs CommandCloseOpenActions.
        /// </summary>
        public Action OnClose => () => ViewModel?.CommandCloseOpenActions?.ExecuteIfAble();

        /// <summary>
        /// One row type; each bind hands the holder the view model at its position, so a recycled
        /// holder takes on its new source.
        /// </summary>
        private class SourceAdapter : PeldevioRecyclerViewAdapter<IConfigurableSourceViewModel>
        {
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
                => new SourceViewHolder(LayoutInflater.Inflate(Resource.Layout.item_configure_source, parent, false));

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
                => ((SourceViewHolder)holder).ViewModel = GetItemAt(position);
        }

        /// <summary>
        /// One source: its name field and its shown switch write their edits to the source's view
        /// model, and follow it only where they differ, so an edit is not echoed back.
        /// </summary>
        private class SourceViewHolder : PeldevioRecyclerViewViewHolder<IConfigurableSourceViewModel>, ITextWatcher, CompoundButton.IOnCheckedChangeListener
        {
            private readonly EditText name;
            private readonly Switch visible;

            public SourceViewHolder(View itemView) : base(itemView)
            {
                name = itemView.FindViewById<EditText>(Resource.Id.configuration_source_name);
                visible = itemView.FindViewById<Switch>(Resource.Id.configuration_source_visible);
                // Each holder listens to its own field and switch for its whole life; the view
                // model it writes to changes with each bind.
                name.AddTextChangedListener(this);
                visible.SetOnCheckedChangeListener(this);
            }

            protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
            {
                propertyChangeHandlers.Add(nameof(IConfigurableSourceViewModel.NewName), UpdateName);
                propertyChangeHandlers.Add(nameof(IConfigurableSourceViewModel.NewVisibility), UpdateVisibility);
                propertyChangeHandlers.Add(nameof(IConfigurableSourceViewModel.IsNameValid), UpdateValidity);
            }

            // A name of the wrong length says what is needed.
            private void UpdateValidity()
            {
                if (name != null)
                {
                    // The allowed lengths come from the source's view model, under the same format
                    // as the room name.
                    name.Error = ViewModel.IsNameValid ? null : string.Format(name.Context.GetString(Resource.String.configuration_name_length), ViewModel.MinimumRoomNameLength, ViewModel.MaximumRoomNameLength);
                }
            }

            private void UpdateName()
            {
                // Writing the field raises OnTextChanged; comparing first keeps an equal name from
                // being written back.
                if (name != null && name.Text != ViewModel.NewName)
                {
                    name.Text = ViewModel.NewName;
                }
            }

            private void UpdateVisibility()
            {
                // Setting Checked raises OnCheckedChanged; the comparison stops the same value
                // from being written back.
                if (visible != null && visible.Checked != ViewModel.NewVisibility)
                {
                    visible.Checked = ViewModel.NewVisibility;
                }
            }

            public void AfterTextChanged(IEditable s) { }

            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after) { }

            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
            {
                // ViewModel is null before the first bind, so text events before it are ignored.
                if (ViewModel != null && ViewModel.NewName != name.Text)
                {
                    ViewModel.NewName = name.Text;
                }
            }

            public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
            {
                // Writes only a changed value, so a switch set from the view model does not write
                // it again.
                if (ViewModel != null && ViewModel.NewVisibility != isChecked)
                {
                    ViewModel.NewVisibility = isChecked;
                }
            }
        }
    }
}
