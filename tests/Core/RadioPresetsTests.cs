/*
 * End-to-end check of radio presets, wired on SimulatedHouse's thread as App wires them. A room
 * cache and RadioPresetsManager are subscribed to a store from AppFiles, and the Lounge is made
 * the current room. The preset titles the store then lists are compared. A RadioPresetsViewModel
 * next reads the store while the Android main looper is held busy and two list updates arrive.
 * Once the looper is released, the page must show only the last list. Finally one preset is
 * played, and the room's info controller must report its URI.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using bravarex.Core.Browse.RadioPresets;
using bravarex.Core.Browse.RadioPresets.Store;
using bravarex.Core.Browse.RadioPresets.ViewModels;
using bravarex.Core.Common;
using bravarex.Core.House.Store;
using CyreTro.Os.App;
using MvvmCross;
using Xunit;

namespace Tests.Core
{
    /// <summary>RadioPresetsManager, wired as App wires it, lists the current room's presets from the simulated device, the Radio page shows
    /// the list the store holds last; one of them is played.</summary>
    [Collection("App")]
    public class RadioPresetsTests : ILocalisedTextProvider
    {
        public string Language => "en";
        /// <summary>
        /// Returns the comment argument as the label, so no resource lookup is needed.
        /// </summary>
        public string Text(string key, string comment) => comment;

        [Fact]
        public void CurrentRoomsPresetsAreListedAndOnePlays()
        {
            // Registers this class only when no provider is already present, because the container
            // is shared across the App collection.
            if (!Mvx.IoCProvider.TryResolve<ILocalisedTextProvider>(out _))
            {
                Mvx.IoCProvider.RegisterSingleton<ILocalisedTextProvider>(this);
            }
            using (var house = new SimulatedHouse())
            using (var files = new AppFiles())
            using (var settings = files.OpenSettings())
            {
                var roomCache = new StandardRoomCache(house.Thread);
                var presets = new RadioPresetsManager(house.Log, house.Thread, roomCache);
                var store = AppFiles.Store(settings);
                var lounge = house.Room("Lounge");
                house.Thread.Execute(() =>
                {
                    roomCache.SubscribeToStore(store);
                    presets.Subscribe(store);
                    roomCache.SubscribeToHouse(house.House);
                    store.Dispatch(new HouseSetCurrentRoom(lounge.Id));
                });

                // The list comes from the device asynchronously, so reading it before the status
                // becomes Available could see an empty or stale list.
                house.WaitFor(() => store.GetState().Browse.RadioPresetsState.CurrentStatus == ERadioPresetStatus.Available);
                var list = store.GetState().Browse.RadioPresetsState.PresetList.ToList();
                var title = new TagManager().Audio.Title;
                Assert.Equal(new[] { "Jazz FM", "Classic Radio" }, list.Select(p => p[title].Value));

                // The Radio page lists them; while the main thread is busy, a third preset comes and goes again.
                var page = AppFiles.WithStore(store, () => new RadioPresetsViewModel());
                var main = new Handler(Looper.MainLooper);
                var busy = new ManualResetEventSlim();
                // Posting a blocking wait holds the main looper. Both dispatches below therefore
                // land before the page can handle either of them.
                main.Post(() => busy.Wait());
                store.Dispatch(new RadioPresetsSetPresetList(ERadioPresetStatus.Available, list.Append(list[0]).ToList()));
                store.Dispatch(new RadioPresetsSetPresetList(ERadioPresetStatus.Available, list.AsEnumerable().Reverse().ToList()));
                busy.Set();
                var shown = new TaskCompletionSource<string[]>();
                // Posted after the release, so this runs behind any work the two updates queued.
                // The page is read in its settled state, expected to be the reversed list with no
                // third entry.
                main.Post(() => shown.SetResult(page.RadioPresets.Select(p => p.MediaPreset[title].Value).ToArray()));
                Assert.Equal(new[] { "Classic Radio", "Jazz FM" }, shown.Task.Result);
                page.Dispose();

                // Play runs on the house thread. Wait blocks until the task it returns completes.
                house.On(() => list[1].Play()).Wait();
                using (var info = house.On(() => lounge.CreateInfoController()))
                {
                    // list[1] is Classic Radio, so the Lounge's metadata must reach that preset's
                    // URI.
                    house.WaitFor(() => info.Metadata.Value?.Uri == "http://127.0.0.1/radio/classic");
                }
                // Both disposals go through the house thread, where the subscriptions were made.
                house.Thread.Execute(presets.Dispose);
                house.Thread.Execute(roomCache.Dispose);
            }
        }
    }
}
