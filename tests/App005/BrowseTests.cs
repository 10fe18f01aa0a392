// The Browse tab of the started app: opening the house's media server and playing what it holds on the current room.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using bravarex.Core.Browse.UPnP.ViewModels;
using bravarex.Core.Common.ViewModels;
using CyreTro.Os.App;
using MvvmCross.IoC;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class BrowseTests
    {
        private readonly AppFixture iApp;

        public BrowseTests(AppFixture aApp) { iApp = aApp; }

        // The page the app last presented for a view model type, as its fragment finds it in the app's view model registry.
        internal T Page<T>() where T : class
        {
            var registry = typeof(IMvxIoCProvider).GetMethods().First(m => m.Name == "Resolve" && m.IsGenericMethod && m.GetParameters().Length == 0)
                .MakeGenericMethod(Type.GetType("bravarex.ViewUtil.IViewModelRegistry, bravarex", true)).Invoke(iApp.IoC, null);
            var pages = (Dictionary<string, IBravarexViewModel>)registry.GetType().GetField("viewModelLookup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(registry);
            return pages.Values.OfType<T>().LastOrDefault();
        }

        // A listed item by title; the page's rows are read by index as the list view does.
        private IMediaDatum Item(ISnapshotViewModel<IMediaDatum> aPage, string aTitle)
            => Enumerable.Range(0, aPage.SnapshotCount).Select(i => aPage.Snapshot[i]).FirstOrDefault(d => d?[iApp.Tags.Container.Title]?.Value == aTitle || d?[iApp.Tags.Audio.Title]?.Value == aTitle);

        [Fact]
        public void OpenTheMediaServerAndPlayAnAlbumOnTheCurrentRoom()
        {
            iApp.Select("Lounge");
            iApp.Fill("Lounge");
            var browse = iApp.Browse;
            iApp.WaitFor(() => browse.MediaEndpoints.ViewModels.Any(c => c.Title == "Music Store"), 20);
            var server = iApp.OnMain(() => browse.MediaEndpoints.ViewModels.First(c => c.Title == "Music Store"));
            iApp.OnMain(() => browse.CommandSelectMediaEndpoint.Execute(server));
            iApp.WaitFor(() => Page<UPnPRootViewModel>()?.SnapshotCount == 2);
            var root = iApp.OnMain(() => Page<UPnPRootViewModel>());
            iApp.WaitFor(() => Item(root, "Blue Train") != null);
            var album = iApp.OnMain(() => Item(root, "Blue Train"));
            iApp.WaitFor(() => root.CommandPlay.CanExecute(album));
            iApp.OnMain(() => root.CommandPlay.Execute(album));
            iApp.Eventually(() => iApp.Titles("Lounge").SequenceEqual(new[] { "Blue Train", "Moment's Notice" }));
            var playlist = iApp.Playlist("Lounge");
            iApp.WaitForDevice("Lounge", _ => playlist.TransportState.Value == "Playing");
        }
    }
}
