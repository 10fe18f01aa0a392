/*
 * Hosts a pins view model for a page and can send the user on to pin configuration for the store's
 * current room. The constructor resolves a thread and a pins manager from the IoC container and
 * passes them, with inherited services, to the inner view model. This view model disposes that
 * inner one.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Device.ViewModels.Pins;
using bravarex.Core.House.Store;
using bravarex.Core.Pins;

using MvvmCross;

using CyreTro.Os.App;


namespace bravarex.Core.House.ViewModels
{
    public class AllPinsViewModel : BravarexViewModelBase<DefaultViewModelParams>, IAllPinsViewModel
    {
        private PinsViewModel? pinsViewModel;
        public IPinsViewModel PinsViewModel => pinsViewModel;

        public void OpenPinsConfiguration()
        {
            string roomId = store.GetState().House.CurrentRoom;
            // The room id is read from the store when the method is called, so it follows
            // whichever room is current at that moment.
            string path = $"configure-pins?room-id={roomId}";
            NavigationService.NavigateInto(SourceHandler, path);
        }

        public AllPinsViewModel()
        {
            IWatchableThread thread = MvvmCross.Mvx.IoCProvider.Resolve<IWatchableThread>();
            IPinsManager pinsManager = MvvmCross.Mvx.IoCProvider.Resolve<IPinsManager>();
            pinsViewModel = new PinsViewModel(log, store, thread, pinsManager, textProvider, NavigationService);
            PageTitle = textProvider.Text("Pin.Header", "Pin Header");
        }

        public override void OnInitialized()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                pinsViewModel?.Dispose();
                pinsViewModel = null;
            }

            base.Dispose(disposing);
        }
    }
}
