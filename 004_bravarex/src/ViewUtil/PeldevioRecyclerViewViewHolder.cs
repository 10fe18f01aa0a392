/*
 * Holders here attach click and long-click listeners to the item view and clear them when
 * disposed. The generic holder forwards a view model's PropertyChanged events to a
 * PropertyChangedHelper, whose handlers the subclass registers during construction. Assigning
 * ViewModel moves the subscription from the old model to the new one and runs each registered
 * handler once, so the cell reflects the new model at once.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace bravarex.ViewUtil
{
    // Base view holder used by all peldevio app view holders.
    // The specialised version adds support for easier view model subscription.
    internal class PeldevioRecyclerViewViewHolder : RecyclerView.ViewHolder
    {
        public PeldevioRecyclerViewViewHolder(View itemView) : base(itemView)
        {
        }


        public void SetOnClickListener(View.IOnClickListener listener)
        {
            ItemView?.SetOnClickListener(listener);
        }

        public void SetOnLongClickListener(View.IOnLongClickListener listener)
        {
            ItemView?.SetOnLongClickListener(listener);
        }


        protected override void Dispose(bool disposing)
        {
            // The listeners are cleared so the item view no longer refers to them after disposal.
            if(disposing && ItemView != null)
            {
                ItemView.SetOnClickListener(null);
                ItemView.SetOnLongClickListener(null);
            }
            base.Dispose(disposing);
        }
    }

    // Specialised holder implementation that allows you to easily register reaction functions to
    // view model's property changed events. (See PropertyChangeHelper)
    internal abstract class PeldevioRecyclerViewViewHolder<TViewModel> : PeldevioRecyclerViewViewHolder, IPropertyChangedHelperHost where TViewModel : INotifyPropertyChanged
    {
        public delegate void OnViewModelPropertyChangedHandler(PeldevioRecyclerViewViewHolder<TViewModel> itemView, string changedPropertyName);

        private readonly PropertyChangedHelper propertyChangedHelper;
        private TViewModel viewModel;


        public PeldevioRecyclerViewViewHolder(View itemView) : base(itemView)
        {
            propertyChangedHelper = new PropertyChangedHelper(this);

            // This abstract call happens inside the base constructor, before a subclass
            // constructor body runs, so handlers must not rely on fields that body sets.
            RegisterPropertyChangeHandlers(propertyChangedHelper.PropertyChangeHandlers);
            propertyChangedHelper.ValidateHandlers();
        }

        // Allow various reaction functions to be registered
        protected abstract void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers);

        public TViewModel ViewModel
        {
            get => viewModel;
            set => SetNewViewModel(value);
        }

        private void SetNewViewModel(TViewModel incoming)
        {
            // Assigning the same instance again neither resubscribes nor refreshes the cell.
            if(ReferenceEquals(viewModel, incoming)) { return; }

            if(viewModel != null)
            {
                viewModel.PropertyChanged -= propertyChangedHelper.OnViewModelPropertyChanged;
            }

            viewModel = incoming;

            if (viewModel != null)
            {
                viewModel.PropertyChanged += propertyChangedHelper.OnViewModelPropertyChanged;
            }

            // Force reaction and opdate all properties
            propertyChangedHelper.RaiseAllPropertiesChanged();
        }


        /// <summary>
        /// The helper checks both of these and runs no handler while either is false, for example
        /// after ViewModel is set to null.
        /// </summary>
        public bool HasView => ItemView != null;
        public bool HasViewModel => ViewModel != null;

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(ViewModel != null)
                {
                    ViewModel.PropertyChanged -= propertyChangedHelper.OnViewModelPropertyChanged;
                }

                // This assignment goes through SetNewViewModel, which repeats the unsubscribe
                // above and raises the all-properties event, but no handler runs because
                // HasViewModel is now false.
                ViewModel = default;
            }

            base.Dispose(disposing);
        }
    }
}
