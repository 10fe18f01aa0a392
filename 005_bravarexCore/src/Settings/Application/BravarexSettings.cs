/*
 * Persisted settings object that creates one sub-settings object per feature area, each backed by
 * this instance, and turns them into the starting application state. The base Settings class is
 * constructed first, with the file system, log and write timeout. The constructor then builds the
 * Account, House, Browse, Search, Navigation, Application and Onboarding objects. ToAppState reads
 * each of them back through ToState and fills the remaining slices with newly constructed default
 * states.
 */
using System.Threading.Tasks;

using bravarex.Core.Support;
using bravarex.Core.Settings.Store;
using bravarex.Core.Ncsi.Store;

using evtaFen;

using meldaTo;

using MvvmCross;

using Newtonsoft.Json;

using CyreTro.Os.App;
using CyreTro.Xen;

using Core.Common.Configuration.DeviceUpdates.Store;

using bravarex.Core.Account.Store;

namespace bravarex.Core.Settings.Application
{
    internal class BravarexSettings : evtaFen.Settings,
                                     CyreTro.Os.App.ISettings,
                                     IBravarexSettings
    {
        /// <summary>
        /// Passed to the base constructor as its write timeout; the base class decides what unit
        /// the value is in.
        /// </summary>
        private const uint kWriteTimeout = 1000;

        public BravarexSettings(IFileSystem fileSystem, ILog log, Task<IKeyPair> keyPairTask)
            : base(fileSystem, log, kWriteTimeout)
        {
            // Only the account settings also receive the log and the pending key-pair task.
            Account = new bravarex.Core.Account.Store.AccountSettings(this, log, keyPairTask);
            House = new bravarex.Core.House.Store.HouseSettings(this);
            Browse = new bravarex.Core.Browse.Store.BrowseSettings(this);
            Search = new bravarex.Core.Search.Store.SearchSettings(this);
            Navigation = new bravarex.Core.Navigation.Store.NavigationSettings(this);
            Application = new bravarex.Core.Settings.Store.ApplicationSettings(this);
            Onboarding = new bravarex.Core.Onboarding.Store.OnboardingSettings(this);
        }

        public override JsonConverter[] GetConverters()
        {
            return SupportJsonSerialization.kConverters;
        }

        /// <summary>
        /// A key with no stored value reads as string.Empty, the default passed to
        /// GetValueOrDefault.
        /// </summary>
        public string this[string key] => GetValueOrDefault(key, string.Empty);

        public IAccountSettings Account { get; }
        public bravarex.Core.House.Store.IHouseSettings House { get; }
        public bravarex.Core.Browse.Store.IBrowseSettings Browse { get; }
        public bravarex.Core.Search.Store.ISearchSettings Search { get; }
        public bravarex.Core.Navigation.Store.INavigationSettings Navigation { get; }
        public bravarex.Core.Settings.Store.IApplicationSettings Application { get; }
        public bravarex.Core.Onboarding.Store.IOnboardingSettings Onboarding { get; }

        public AppState ToAppState()
        {
            // Arguments must follow the AppState constructor's order. SelectedRoom, Queue, Ncsi,
            // DeviceUpdate and ReviewPrompt are not read from settings and start as new defaults.
            // Application is cast to IFallbackSettings<SettingsState> to reach ToState, and the
            // cast throws InvalidCastException if the object does not implement that interface.
            return new AppState(House.ToState(),
                                new bravarex.Core.SelectedRoom.Store.SelectedRoomState(),
                                Browse.ToState(),
                                Search.ToState(),
                                new bravarex.Core.Queue.Store.QueueState(),
                                ((IFallbackSettings<SettingsState>)Application).ToState(),
                                Navigation.ToState(),
                                Account.ToState(),
                                Onboarding.ToState(),
                                new NcsiState(),
                                new DeviceUpdateState(),
                                new bravarex.Core.ReviewPrompt.Store.ReviewPromptState());
        }
    }
}
