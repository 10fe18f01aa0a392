// Maps view models to the fragments (pages) that show them, and names the fragment tags.
using AndroidX.Fragment.App;
using bravarex.Core.Account.ViewModels;
using bravarex.Core.Artwork;
using bravarex.Core.Browse.CloudPlaylist.ViewModels;
using bravarex.Core.Browse.RadioPresets.ViewModels;
using bravarex.Core.Browse.Spotify;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Browse.ViewModels.Endpoints;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.ViewModels.Actions;
using bravarex.Core.Common.ViewModels.AddToPlaylist;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Common.ViewModels.ModifyPlaylistMetadata;
using bravarex.Core.Common.ViewModels.PinsSelection;
using bravarex.Core.Common.Volume;
using bravarex.Core.Configuration.DeviceConfiguration.ViewModels;
using bravarex.Core.Configuration.DeviceUpdates.ViewModels;
using bravarex.Core.Device.ViewModels.Pins;
using bravarex.Core.House.ViewModels;
using bravarex.Core.House.ViewModels.RoomInfo;
using bravarex.Core.NowPlaying.ViewModels;
using bravarex.Core.Onboarding.ViewModel;
using bravarex.Core.Queue.ViewModels;
using bravarex.Core.Settings.About.ViewModels;
using bravarex.Core.Settings.Account.ViewModels;
using bravarex.Core.Settings.Application.ViewModels;
using bravarex.Core.Settings.AppUpdate.ViewModels;
using bravarex.Core.Settings.Newsfeed.ViewModels;
using bravarex.Core.Settings.Privacy.ViewModels;
using bravarex.Core.Settings.ProductRegistration.ViewModels;
using bravarex.Core.Settings.TorneLio.ViewModels;
using bravarex.Core.Settings.ViewModels;
using bravarex.Navigation;
using System.Runtime.CompilerServices;

namespace bravarex.ViewUtil
{
    /// <summary>
    /// Root fragments are found from the tab root tags, page fragments from the view model's
    /// runtime type, and fragment tags from each view model instance. The static tag table and
    /// counter are the only state here, and they are shared by every caller.
    /// </summary>
    internal static class FragmentFactory
    {
        // One root fragment tag per tab, in tab index order; the tab view models are registered under them. They differ from
        // the tab keys, which name the dialogs of the modals a tab's handler opens (in the same fragment manager).
        public static readonly string[] kTabRootTags =
        {
            TabHelpers.TabIndexToKeyLookup[TabHelpers.kTabRoomsIndex] + "Root",
            TabHelpers.TabIndexToKeyLookup[TabHelpers.kTabBrowseIndex] + "Root",
            TabHelpers.TabIndexToKeyLookup[TabHelpers.kTabQueueIndex] + "Root",
            TabHelpers.TabIndexToKeyLookup[TabHelpers.kTabMoreIndex] + "Root",
        };

        /// <summary>
        /// Tags are keyed by view model instance identity and held weakly, so an entry goes away
        /// with its view model and is never handed to another instance that happens to be equal.
        /// </summary>
        private static readonly ConditionalWeakTable<IBravarexViewModel, string> iTags = new();
        /// <summary>
        /// This is the last number handed out. It is raised with Interlocked, so tags made on
        /// different threads still get distinct numbers, and the first tag ends in "#1".
        /// </summary>
        private static int iNextTag;

        public static Fragment CreateRootFragment(string tag)
        {
            // The position in kTabRootTags is the tab index, because the array is built in tab
            // index order; a tag made from the Browse tab key plus "Root", for example, gives
            // kTabBrowseIndex.
            var index = Array.IndexOf(kTabRootTags, tag);
            if (index < 0)
            {
                // Any other tag, such as a tab key naming a dialog in the same fragment manager,
                // gets an empty coloured placeholder rather than a tab page.
                return new ColouredFragment();
            }

            // Any index the first three arms don't match falls through to the settings view.
            return index switch
            {
                TabHelpers.kTabRoomsIndex => new Rooms.RoomsView(),
                TabHelpers.kTabBrowseIndex => new Browse.BrowseView(),
                TabHelpers.kTabQueueIndex => new Queue.QueueContentView(),
                _ => new Settings.SettingsView(),
            };
        }

        // The most specific view model interfaces come first. Null when no page shows the view model.
        public static Fragment CreateFragmentFor(IBravarexViewModel viewModel)
        {
            // Arms are tested top to bottom, so a view model matching two patterns gets the
            // earlier one. For example, a view model implementing both ITrackListViewModel and
            // IEndpointViewModel would get the track list view, not the adaptive list grid view.
            // Four arms match concrete classes rather than interfaces, so only those exact classes
            // or their subclasses reach them.
            return viewModel switch
            {
                IRoomsViewModel => new Rooms.RoomsView(),
                IBrowseViewModel => new Browse.BrowseView(),
                IQueueViewModel => new Queue.QueueContentView(),
                ISettingsViewModel => new Settings.SettingsView(),
                IGroupConfigurationViewModel => new Rooms.GroupConfigurationView(),
                IRoomActionsViewModel => new Rooms.RoomCellActionsView(),
                IDeviceRecoveryViewModel => new House.RecoverSystemsView(),
                IUpdateDevicePolicyAcceptanceViewModel => new House.UpdateSystemsPolicyAgreementView(),
                IDeviceUpdateViewModel => new House.UpdateSystemsView(),
                IPinConfigurationViewModel => new Device.ConfigurePinsView(),
                IConfigurableDeviceDetailsViewModel => new Configuration.ConfigurableDeviceDetailsView(),
                ISourceConfigurationViewModel => new Configuration.SourceConfigurationView(),
                INowPlayingViewModel => new NowPlaying.NowPlayingView(),
                IOnboardingStepViewModel => new Onboarding.OnboardingStartEndView(),
                IInformationViewModel => new Common.InformationView(),
                IActionsViewModel => new Common.Actions.ActionsView(),
                IAddToPlaylistViewModel => new Common.Actions.AddToPlaylistView(),
                IModifyPlaylistMetadataViewModel => new Common.Actions.ModifyPlaylistView(),
                IContentSortingViewModel => new Browse.ContentSortingView(),
                IAddMediaEndpointViewModel => new Browse.AddMediaEndpointView(),
                IServiceLoginViewModel => new Browse.ServiceLoginView(),
                IRadioPresetsViewModel => new Browse.RadioPresetsView(),
                ISpotifyConnectInfoViewModel => new Browse.SpotifyConnectView(),
                IArtistViewModel => new Browse.ArtistView(),
                ISectionedViewModel => new Browse.SectionedView(),
                IFixedSearchTermEndpointViewModel => new Browse.FixedSearchTermEndpointView(),
                ICloudPlaylistRootViewModel => new Browse.CloudPlaylistView(),
                ITrackListViewModel => new Browse.TracklistView(),
                IMinimalArtistViewModel => new Browse.MinimalArtistView(),
                IEndpointViewModel => new Browse.AdaptiveListGridView(),
                IAboutViewModel => new Settings.About.AboutView(),
                IAccountViewModel => new Settings.Account.AccountView(),
                IAssociateProductsViewModel => new Settings.Account.AssociateProductsView(),
                IAuthViewModel => new Settings.Account.AuthView(),
                IAccountDeletionViewModel => new Settings.Account.DeleteAccountView(),
                IZendaNorViewModel => new Settings.Account.ZendaNorView(),
                ITorneLioViewModel => new Settings.TorneLio.TorneLioView(),
                IAppUpdateViewModel => new Settings.AppUpdate.AppUpdateView(),
                IApplicationViewModel => new Settings.Application.ApplicationView(),
                DefaultPlayModePreferenceSelectionViewModel => new Settings.Application.DefaultPlayModePreferenceSelectionView(),
                AutoLockPreferenceSelectionViewModel => new Settings.Application.AutoLockPreferenceSelectionView(),
                UpnpLayoutPreferencesViewModel => new Settings.Application.UPnPLayoutPreferenceSelectionView(),
                AppAppearancePreferenceViewModel => new Settings.Application.AppAppearancePreferenceSelectionView(),
                ISubnetViewModel => new Settings.Application.SubnetPreferenceSelectionView(),
                INewsArticleViewModel => new Settings.Newsfeed.NewsArticleView(),
                INewsfeedViewModel => new Settings.Newsfeed.NewsListView(),
                IPrivacyViewModel => new Settings.Privacy.PrivacyView(),
                IProductRegistrationViewModel => new Settings.ProductRegistration.ProductRegistrationView(),
                IVolumeViewModel => new Common.VolumeView(),
                IRoomSystemInfoViewModel => new Rooms.RoomSystemInfoView(),
                IAllPinsViewModel => new Device.AllPinsView(),
                IPinsSelectionViewModel => new Device.PinsSelectionView(),
                IFullscreenArtworkViewmodel => new Common.FullscreenArtworkView(),
                _ => null,
            };
        }

        // Each view model instance gets its own tag, the same one each time it is asked for.
        public static string FragmentTagFor(IBravarexViewModel viewModel)
        {
            // GetValue runs the factory only when the instance has no tag yet, so the counter
            // advances once per view model. If the first instance tagged is of a class named A, it
            // gets "A#1", and the next new instance, of any class B, gets "B#2". Asking again for
            // the first instance still gives "A#1".
            return iTags.GetValue(viewModel, vm => $"{vm.GetType().Name}#{Interlocked.Increment(ref iNextTag)}");
        }
    }
}
