/*
 * Ties an Android fragment to a view model that raises property-change events, and keeps the
 * page-title label and the two toolbar halves in step with the fragment lifecycle. A view model
 * can arrive through the ViewModel setter or by tag lookup in the registry. It is then wired to a
 * PropertyChangedHelper, which calls the per-property handlers that subclasses register.
 * OnViewCreated binds the title label and replays every property, so views that exist only after
 * creation still pick up the current state. OnStart and OnStop hand the toolbar halves to the
 * subclass setup and teardown hooks, and OnDestroy detaches the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

using MvvmCross;

using CyreTro.Os.App;

using bravarex.Core.Common.ViewModels;

namespace bravarex.ViewUtil
{
    internal abstract class BaseFragment<TViewModel> : Fragment, IBaseFragment, IPropertyChangedHelperHost
        where TViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Runs once, from the constructor, to fill the helper's handler dictionary keyed by
        /// property name; ValidateHandlers checks the result straight after.
        /// </summary>
        protected abstract void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers);

        protected virtual string PageTitle { get; } = string.Empty;

        public BaseFragment()
        {
            // Lazy defers the IoC resolve until TextProvider is first read, so constructing the
            // fragment does not touch the text provider.
            textProvider = new Lazy<ILocalisedTextProvider>(() => Mvx.IoCProvider.Resolve<ILocalisedTextProvider>());
            propertyChangedHelper = new PropertyChangedHelper(this);
            titleLabel = null;
            viewModelInternal = default(TViewModel);

            // If the fragment has a tag, pass this to the viewmodel registry to retrieve
            if (!String.IsNullOrEmpty(Tag))
            {
                // A view model found here is wired up before any handlers are registered; OnAttach
                // repeats the lookup if this one leaves ViewModel null.
                this.SetNewViewModel(GetViewModelFromRegistry(Tag));
            }

            this.RegisterPropertyChangeHandlers(propertyChangedHelper.PropertyChangeHandlers);
            propertyChangedHelper.ValidateHandlers();
        }

        public TViewModel ViewModel
        {
            get { return viewModelInternal; }
            set { SetNewViewModel(value); }
        }

        /// <summary>
        /// Each command is null when the view model does not implement IBravarexViewModel,
        /// including when no view model is set.
        /// </summary>
        public ICommand CommandNavigateBack => ViewModel is IBravarexViewModel bravarexViewModel ? bravarexViewModel.CommandNavigateBack : null;

        public ICommand CommandPhysicalVolumeUpPressed => ViewModel is IBravarexViewModel bravarexViewModel ? bravarexViewModel.CommandPhysicalVolumeUpPressed : null;

        public ICommand CommandPhysicalVolumeDownPressed => ViewModel is IBravarexViewModel bravarexViewModel ? bravarexViewModel.CommandPhysicalVolumeDownPressed : null;

        protected ILocalisedTextProvider TextProvider => textProvider.Value;

        // Needs to happen in here as Activity may not be available in OnCreateView
        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            // Only fills in a missing view model, so one already assigned through the setter or
            // the constructor is kept.
            if (!string.IsNullOrEmpty(Tag) && ViewModel == null)
            {
                SetNewViewModel(GetViewModelFromRegistry(Tag));
            }
        }

        private void SetNewViewModel(TViewModel viewModel)
        {
            // Assigning the current instance again returns early, which avoids a second
            // subscription and a redundant full refresh.
            if (ReferenceEquals(viewModel, viewModelInternal))
            {
                return;
            }

            if (viewModelInternal != null)
            {
                // Unsubscribe before swapping, so a replaced view model stops driving this
                // fragment's handlers.
                viewModelInternal.PropertyChanged -= propertyChangedHelper.OnViewModelPropertyChanged;
            }

            viewModelInternal = viewModel;

            if (viewModelInternal != null)
            {
                viewModelInternal.PropertyChanged += propertyChangedHelper.OnViewModelPropertyChanged;
            }

            this.OnViewModelSet();
            // The subclass hook runs first, then every registered handler fires, so views reflect
            // the new model, or its absence when null.
            propertyChangedHelper.RaiseAllPropertiesChanged();
        }

        protected virtual void SetupToolbar(LinearLayout lhs, LinearLayout rhs) { }

        protected virtual void TeardownToolbar(LinearLayout lhs, LinearLayout rhs) { }

        protected virtual void OnViewModelSet()
        {

        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            var (title, _, _) = GetToolbarControls();
            // The label is held for SetPageTitle until OnStop clears it.
            titleLabel = title;

            if (viewModelInternal != null)
            {
                // Called again because the view model may have been set before the views existed,
                // when OnViewModelSet had nothing to bind to.
                OnViewModelSet();
            }

            propertyChangedHelper.RaiseAllPropertiesChanged();
            SetPageTitle(PageTitle);
        }

        public override void OnStart()
        {
            base.OnStart();

            var (_, lhs, rhs) = GetToolbarControls();

            // Both halves are required; if either is missing, setup is skipped, and OnStop skips
            // teardown on the same test.
            if (lhs != null && rhs != null)
            {
                this.SetupToolbar(lhs, rhs);
            }
        }

        public override void OnStop()
        {
            var (_, lhs, rhs) = GetToolbarControls();
            // From here SetPageTitle does nothing until OnViewCreated captures the label again.
            titleLabel = null;

            if (lhs != null && rhs != null)
            {
                this.TeardownToolbar(lhs, rhs);
            }

            base.OnStop();
        }

        public override void OnDestroy()
        {
            if (viewModelInternal != null)
            {
                // Detaching here means the view model no longer holds the destroyed fragment's
                // handler.
                viewModelInternal.PropertyChanged -= propertyChangedHelper.OnViewModelPropertyChanged;
            }

            viewModelInternal = default(TViewModel);
            base.OnDestroy();
        }

        protected void SetPageTitle(string pageTitle)
        {
            // An empty title is ignored, so the default empty PageTitle leaves whatever text the
            // label already shows.
            if (!String.IsNullOrEmpty(pageTitle) && titleLabel != null)
            {
                titleLabel.Text = pageTitle;
                titleLabel.RequestLayout();
            }
        }

        public bool HasView => View != null;

        public bool HasViewModel => ViewModel != null;

        private (TextView, LinearLayout, LinearLayout) GetToolbarControls()
        {
            if (Activity != null)
            {
                // The activity lookup wins when attached; otherwise the fragment's root view is
                // searched. Any of the three may still be null if its id is not found.
                return (Activity.FindViewById<TextView>(Resource.Id.tvTitle), Activity.FindViewById<LinearLayout>(Resource.Id.lhs_tool), Activity.FindViewById<LinearLayout>(Resource.Id.rhs_tool));
            }
            else if (View != null && View.RootView != null)
            {
                var parentView = View.RootView;
                return (parentView.FindViewById<TextView>(Resource.Id.tvTitle), parentView.FindViewById<LinearLayout>(Resource.Id.lhs_tool), parentView.FindViewById<LinearLayout>(Resource.Id.rhs_tool));
            }
            else
            {
                return (null, null, null);
            }
        }

        private static TViewModel GetViewModelFromRegistry(string viewModelTag)
        {
            var viewModelRegistry = Mvx.IoCProvider.Resolve<IViewModelRegistry>();
            var rawViewModel = viewModelRegistry.GetViewModelWithTag(viewModelTag);

            // No entry, or an entry of another type, yields default(TViewModel).
            if (rawViewModel is TViewModel viewModel)
            {
                return viewModel;
            }
            else
            {
                return default(TViewModel);
            }
        }

        private readonly PropertyChangedHelper propertyChangedHelper;
        private readonly Lazy<ILocalisedTextProvider> textProvider;
        private TextView titleLabel;
        private TViewModel viewModelInternal;
    }
}
