using MvvmCross.ViewModels;
using MvvmCross.Commands;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using bravarex.Core.Browse.Store;
using meldaTo;
using Redux;

namespace bravarex.Core.Browse.ViewModels.MediaEndpointCells
{
    /// <summary>
    /// Base ViewModel for media endpoint cells providing common functionality including
    /// store subscriptions, state management, and command bindings.
    /// </summary>
    internal abstract class MediaEndpointCellViewModelBase : MvxViewModel, IMediaEndpointCellViewModel, IDisposable
    {
        protected readonly meldaTo.ILog log;
        protected readonly IStore<AppState> store;
        protected readonly CyreTro.Os.App.ILocalisedTextProvider textProvider;
        protected readonly bravarex.Core.Navigation.INavigationService navigationService;
        private readonly CompositeDisposable subscriptions;

        private string title;
        private string artwork;
        private string subtitle;
        private bool isAvailable;
        private bool isConfigured;
        private bool hideLogoutAction;
        private bool requiresAuthentication;

        /// <summary>
        /// Virtual subscription factories and abstract command factories are called from here.
        /// Overrides therefore run before a derived class's constructor body and must not rely on
        /// fields it sets. Subscriptions are created before the commands, so the command properties
        /// are still null while any override or callback runs during subscription.
        /// </summary>
        protected MediaEndpointCellViewModelBase(
            string endpointId,
            IStore<AppState> store,
            bravarex.Core.Navigation.INavigationService navigationService,
            meldaTo.ILog log,
            CyreTro.Os.App.ILocalisedTextProvider textProvider)
        {
            // Set before the subscriptions are created, since every subscription callback looks up
            // this id.
            EndpointId = endpointId;
            this.store = store;
            this.navigationService = navigationService;
            this.log = log;
            this.textProvider = textProvider;
            // Must exist before subscribing, because every subscription returned by a factory is
            // added to it.
            subscriptions = new CompositeDisposable();

            // Subscribe to observables
            SubscribeToStore();

            // Initialize commands
            CommandDelete = CreateCommandDelete();
            CommandConfigure = CreateCommandConfigure();
            CommandAuthenticate = CreateCommandAuthenticate();
        }

        public string EndpointId { get; }

        /// <summary>
        /// Gets the display title for this endpoint.
        /// </summary>
        public string Title
        {
            get => title;
            // SetProperty raises change notification only when the value differs, so repeated
            // store emissions with equal values cause no view updates.
            protected set => SetProperty(ref title, value);
        }

        /// <summary>
        /// Gets the subtitle or secondary information for this endpoint.
        /// </summary>
        public string Subtitle
        {
            get => subtitle;
            protected set => SetProperty(ref subtitle, value);
        }

        /// <summary>
        /// Gets the URI to the artwork/logo icon for this endpoint.
        /// </summary>
        public string Artwork
        {
            get => artwork;
            protected set => SetProperty(ref artwork, value);
        }

        /// <summary>
        /// Gets whether this endpoint is currently available.
        /// </summary>
        public bool IsAvailable
        {
            get => isAvailable;
            protected set => SetProperty(ref isAvailable, value);
        }

        /// <summary>
        /// Gets whether this endpoint is configured in the app.
        /// </summary>
        public virtual bool IsConfigured
        {
            get => isConfigured;
            protected set => SetProperty(ref isConfigured, value);
        }

        /// <summary>
        /// Gets whether the cell menu should hide the logout action.
        /// </summary>
        public virtual bool HideLogoutAction
        {
            get => hideLogoutAction;
            protected set => SetProperty(ref hideLogoutAction, value);
        }

        /// <summary>
        /// Gets whether this endpoint requires authentication.
        /// </summary>
        public bool RequiresAuthentication
        {
            get => requiresAuthentication;
            protected set => SetProperty(ref requiresAuthentication, value);
        }

        // INTERFACE COMMAND PROPERTIES
        public IMvxCommand CommandDelete { get; }
        public IMvxCommand CommandConfigure { get; }
        public IMvxCommand CommandAuthenticate { get; }

        /// <summary>
        /// Sets whether the cell is in editing mode.
        /// </summary>
        /// <param name="editing">True if in editing mode, false otherwise.</param>
        public virtual void SetEditing(bool editing)
        {
            // Base implementation - subclasses can override if needed
        }

        /// <summary>
        /// Creates the command for deleting/unregistering this endpoint.
        /// Override this method to provide endpoint-specific delete behavior.
        /// </summary>
        /// <returns>A command that can be executed to delete this endpoint.</returns>
        public abstract IMvxCommand CreateCommandDelete();

        /// <summary>
        /// Creates the command for configuring this endpoint.
        /// Override this method to provide endpoint-specific configure behavior.
        /// </summary>
        /// <returns>A command that can be executed to configure this endpoint.</returns>
        public abstract IMvxCommand CreateCommandConfigure();

        /// <summary>
        /// Creates the command for authenticating with this endpoint.
        /// Override this method to provide endpoint-specific authentication behavior.
        /// </summary>
        /// <returns>A command that can be executed to authenticate with this endpoint.</returns>
        public abstract IMvxCommand CreateCommandAuthenticate();

        protected virtual IDisposable CreateConfiguredSubscription()
        {
            // Runs only when the configured list differs from the previous value under its default
            // equality. IsConfigured then tracks membership, e.g. a list of "e1" and "e2" gives
            // true for EndpointId "e2" and false for "e3".
            return store
                .Select(state => state.Browse.ConfiguredMediaEndpoints)
                .DistinctUntilChanged()
                .Subscribe(configuredEndpoints =>
                {
                    UpdateViewModelSafely("ConfigurationSubscription", () =>
                    {
                        IsConfigured = configuredEndpoints.Contains(EndpointId);
                    });
                });
        }

        /// <summary>
        /// Subscribes to the availability state changes in the store.
        /// Override this method to provide endpoint-specific availability logic.
        /// </summary>
        /// <returns>A disposable subscription for availability updates.</returns>
        protected virtual IDisposable CreateAvailabilitySubscription()
        {
            // An endpoint missing from the cache counts as unavailable. One that is present is
            // available only in the Available discovery state.
            return store
                .Select(state => state.Browse.MediaEndpointCache)
                .DistinctUntilChanged()
                .Subscribe(state =>
                {
                    UpdateViewModelSafely("AvailabilitySubscription", () =>
                    {
                        if (state.TryGetValue(EndpointId, out var mediaEndpointState))
                        {
                            IsAvailable = mediaEndpointState.DiscoveryState == EMediaEndpointDiscoveryState.Available;
                        }
                        else
                        {
                            IsAvailable = false;
                        }
                    });
                });
        }

        /// <summary>
        /// Subscribes to the ViewModel update state changes in the store in order to update the ViewModel
        /// when the underlying endpoint state changes.
        /// Override this method to provide endpoint-specific state update logic.
        /// </summary>
        /// <returns>A disposable subscription for state updates.</returns>
        protected virtual IDisposable CreateViewModelUpdateSubscription()
        {
            // Reads the same cache as the availability subscription, so each cache change runs
            // both. A missing entry leaves Title and Artwork at their last values rather than
            // clearing them.
            return store
                .Select(state => state.Browse.MediaEndpointCache)
                .DistinctUntilChanged()
                .Subscribe(state =>
                {
                    UpdateViewModelSafely("ViewModelUpdateSubscription", () =>
                    {
                        if (state.TryGetValue(EndpointId, out var mediaEndpointState))
                        {
                            Title = mediaEndpointState.Name;
                            Artwork = mediaEndpointState.Artwork;
                        }
                    });
                });
        }

        /// <summary>
        /// Subscribes to the authentication state changes in the store for authenticated endpoints.
        /// Override this method to provide endpoint-specific authentication logic.
        /// </summary>
        /// <returns>A disposable subscription for authentication updates, or null if not applicable.</returns>
        protected virtual IDisposable CreateAuthenticationSubscription()
        {
            // Default implementation returns null for non-authenticated endpoints
            return null;
        }

        /// <summary>
        /// Helper method to dispatch actions to the store.
        /// </summary>
        /// <param name="action">The action to dispatch.</param>
        protected void Dispatch(IAction action)
        {
            store.Dispatch(action);
        }

        /// <summary>
        /// Runs a store-driven update and logs any exception instead of letting it escape the
        /// observer callback. One bad state value then does not throw into the store's
        /// notification, and later updates still reach the cell. The log source is the class name
        /// plus the endpoint, e.g. "MediaEndpointCellViewModelBase::e1".
        /// </summary>
        protected void UpdateViewModelSafely(string subscriptionName, Action updateAction)
        {
            try
            {
                updateAction();
            }
            catch (System.Exception e)
            {
                log.With("MediaEndpointCellViewModelBase::" + EndpointId, subscriptionName).Write("Failed", e);
            }
        }

        /// <summary>
        /// Factories may return null to opt out, and only non-null subscriptions are kept. They are
        /// created in the order configuration, availability, view-model update, authentication.
        /// </summary>
        private void SubscribeToStore()
        {
            // Subscribe to configuration changes
            var configurationSubscription = CreateConfiguredSubscription();
            if (configurationSubscription != null)
                subscriptions.Add(configurationSubscription);

            // Subscribe to availability changes
            var availabilitySubscription = CreateAvailabilitySubscription();
            if (availabilitySubscription != null)
                subscriptions.Add(availabilitySubscription);

            // Subscribe to state changes
            var stateSubscription = CreateViewModelUpdateSubscription();
            if (stateSubscription != null)
                subscriptions.Add(stateSubscription);

            // Subscribe to authentication changes (for authenticated endpoints)
            var authSubscription = CreateAuthenticationSubscription();
            if (authSubscription != null)
                subscriptions.Add(authSubscription);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path disposes the subscriptions, which ends all store updates to this
        /// cell. With disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                subscriptions?.Dispose();
            }
        }
    }
}
