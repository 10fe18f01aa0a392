// The app started once per test run the way the start program does (stubs/Start), for the tests that use it as the user does.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common;
using bravarex.Core.House.ViewModels;
using bravarex.Core.NowPlaying.ViewModels;
using bravarex.Core.Queue.ViewModels;
using bravarex.Core.Settings.ViewModels;
using bravarex.Core.ViewModels;
using CyreTro.Os.App;
using MvvmCross;
using MvvmCross.IoC;
using Xunit;

// The app's statics (Mvx.IoCProvider, Application.Context, Looper) are shared by every test that resolves from the container,
// so test collections do not run alongside each other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.App005
{
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    public sealed partial class AppFixture : IDisposable
    {
        private INowPlayingViewModel iNowPlaying;

        public AppFixture() : this("bravarex-tests", null) { }

        /// <summary>The app started on an install: a fresh one, or with aKept the data an earlier start left (moved in before the app starts).</summary>
        internal AppFixture(string aInstall, string aKept)
        {
            var launched = new TaskCompletionSource();
            new Thread(() =>
            {
                try
                {
                    Start.Program.Launch(aInstall);
                    if (aKept != null)
                    {
                        var data = Path.Combine(Path.GetTempPath(), aInstall);
                        if (Directory.Exists(data)) Directory.Delete(data, true);
                        Directory.Move(aKept, data);
                    }
                    ((Android.App.Application)Android.App.Application.Context).RegisterActivityLifecycleCallbacks(new Resumed());
                    launched.SetResult();
                }
                catch (Exception e) { launched.SetException(e); return; }
                while (true)
                {
                    // A fault in posted work must not stop the main-thread queue for the other tests.
                    try { Looper.Loop(); return; }
                    catch (Exception e) { Console.Error.WriteLine(e); }
                }
            }) { IsBackground = true, Name = "main" }.Start();
            Assert.True(launched.Task.Wait(TimeSpan.FromSeconds(30)), "launch timed out");
            // The main view model is registered before its tabs are made.
            WaitFor(() => IoC.TryResolve<IMainViewModel>(out _) && House?.RoomList.Count == 2, 30);
        }

        public IMvxIoCProvider IoC => Mvx.IoCProvider;
        public BravarexViewModel Main => (BravarexViewModel)IoC.Resolve<IMainViewModel>();
        public HouseViewModel House => (HouseViewModel)Main.ViewModelForTab("Rooms");
        public BrowseViewModel Browse => (BrowseViewModel)Main.ViewModelForTab("Browse");
        public QueueViewModel Queue => (QueueViewModel)Main.ViewModelForTab("Queue");
        public SettingsViewModel More => (SettingsViewModel)Main.ViewModelForTab("More");
        // Each read of the main view model's property makes a new one, so the fixture keeps the first.
        public INowPlayingViewModel NowPlaying => iNowPlaying ??= OnMain(() => Main.NowPlayingViewModel);

        /// <summary>Runs work on the main-thread queue and waits for its result.</summary>
        public T OnMain<T>(Func<T> aWork)
        {
            var done = new TaskCompletionSource<T>();
            new Handler(Looper.MainLooper).Post(() =>
            {
                try { done.SetResult(aWork()); }
                catch (Exception e) { done.SetException(e); }
            });
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(10)), "main thread timed out");
            return done.Task.Result;
        }

        public void OnMain(Action aWork) => OnMain(() => { aWork(); return true; });

        /// <summary>Waits for a condition checked on the main-thread queue.</summary>
        public void WaitFor(Func<bool> aCondition, int aSeconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!OnMain(aCondition))
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(aSeconds)) Assert.Fail("timed out; shown: " + string.Join(" | ", Texts()));
                Thread.Sleep(20);
            }
        }

        public RoomViewModel Room(string aName) => OnMain(() => House.RoomList.Cast<RoomViewModel>().Single(r => r.RoomName == aName));

        /// <summary>What the simulated device of a room holds, read on the network thread.</summary>
        public T Device<T>(string aName, Func<IStandardRoom, T> aRead)
        {
            var result = default(T);
            IoC.Resolve<IWatchableThread>().Execute(() => result = aRead(IoC.Resolve<IStandardRoomCache>().RoomsAllList.Values.Single(r => r.Name == aName)));
            return result;
        }

        /// <summary>A simulated device as the app's updates and recovery find it, read on the network thread.</summary>
        public T Volkano<T>(string aUdn, Func<IVolkanoDevice, T> aRead)
        {
            var topology = (ITopologyVolkano)typeof(bravarex.Core.App).GetField("topologyVolkano", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(IoC.Resolve<MvvmCross.ViewModels.IMvxApplication>());
            var result = default(T);
            IoC.Resolve<IWatchableThread>().Execute(() => result = aRead(topology.Devices.Values.SingleOrDefault(d => d.Udn == aUdn)));
            return result;
        }

        public void WaitForDevice(string aName, Func<IStandardRoom, bool> aCondition) => Eventually(() => Device(aName, aCondition));

        /// <summary>Waits for a condition checked on the test thread.</summary>
        public void Eventually(Func<bool> aCondition)
        {
            var clock = Stopwatch.StartNew();
            while (!aCondition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>The playlist service of a room's simulated device.</summary>
        public IProxyPlaylist Playlist(string aName)
        {
            var proxy = new TaskCompletionSource<IProxyPlaylist>();
            Device(aName, r => (IDevice)r).Create<IProxyPlaylist>(proxy.SetResult, CancellationToken.None);
            Assert.True(proxy.Task.Wait(TimeSpan.FromSeconds(5)), "timed out");
            return proxy.Task.Result;
        }

        /// <summary>Fills a room's playlist on the device itself, as another control point would.</summary>
        public void Fill(string aName, params string[] aTitles) => FillWith(aName, aTitles.Select(title => Track(title)).ToArray());

        /// <summary>A track's metadata: its title, a uri made from it unless given, and the other tags given.</summary>
        public MediaMetadata Track(string aTitle, string aUri = null, params (ITag Tag, string Value)[] aTags)
        {
            var metadata = new MediaMetadata();
            metadata.Add(Tags.Audio.Title, aTitle);
            metadata.Add(Tags.Audio.Uri, aUri ?? "http://127.0.0.1/music/" + aTitle + ".flac");
            foreach (var (tag, value) in aTags) metadata.Add(tag, value);
            return metadata;
        }

        public void FillWith(string aName, params IMediaMetadata[] aTracks)
        {
            var playlist = Playlist(aName);
            Task task = null;
            IoC.Resolve<IWatchableThread>().Execute(() => task = playlist.DeleteAll());
            foreach (var track in aTracks)
            {
                Assert.True(task.Wait(TimeSpan.FromSeconds(5)), "timed out");
                IoC.Resolve<IWatchableThread>().Execute(() => task = playlist.InsertEnd(track[Tags.Audio.Uri].Value, track, false));
            }
            Assert.True(task.Wait(TimeSpan.FromSeconds(5)), "timed out");
        }

        /// <summary>The titles in a room's playlist on the device.</summary>
        public string[] Titles(string aName)
        {
            var playlist = Playlist(aName);
            var read = new TaskCompletionSource<string[]>();
            IoC.Resolve<IWatchableThread>().Execute(() => playlist.Snapshot.Value.Read(0, playlist.Snapshot.Value.Total, CancellationToken.None,
                f => read.SetResult(f.Data.Select(p => p[Tags.Audio.Title].Value).ToArray())));
            Assert.True(read.Task.Wait(TimeSpan.FromSeconds(5)), "timed out");
            return read.Task.Result;
        }

        public TagManager Tags { get; } = new TagManager();

        /// <summary>Makes a room current as the user does: picks it in the Rooms tab.</summary>
        public void Select(string aName)
        {
            var room = Room(aName);
            OnMain(() => House.HouseSetCurrentRoom.Execute(room));
            WaitFor(() => room.IsSelected);
        }

        public void Dispose() => Looper.MainLooper?.Quit();
    }
}
