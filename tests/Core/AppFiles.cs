using System;
using System.IO;
using System.Threading.Tasks;
using bravarex.Core;
using bravarex.Core.Settings.Application;
using CyreTro.Xen;
using CyreTro.Xen.Storage;
using MvvmCross;
using Redux;

namespace Tests.Core
{
    /// <summary>Test helper: the app's local storage in a temporary folder, its BravarexSettings, and a store built on them as App builds it.</summary>
    internal sealed class AppFiles : IFileSystem, IDisposable
    {
        private readonly string iFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bravarex-" + Guid.NewGuid())).FullName;
        private readonly FileSystem iFileSystem = new FileSystem(null);

        public char DirectorySeparator => iFileSystem.DirectorySeparator;
        public string Combine(string aPath1, string aPath2) => iFileSystem.Combine(aPath1, aPath2);
        public Task<IFolder> CreateLocalApplicationStorage() => iFileSystem.GetFolderFromPathAsync(iFolder);
        public Task<IFolder> GetFolderFromPathAsync(string aPath) => iFileSystem.GetFolderFromPathAsync(aPath);

        public BravarexSettings OpenSettings() => new BravarexSettings(this, new meldaTo.Log(), Task.FromResult<CyreTro.Os.App.IKeyPair>(null));

        public static Store<AppState> Store(BravarexSettings aSettings, params Middleware<AppState>[] aMiddlewares)
        {
            var reducer = AppReducer.Create(aSettings, new meldaTo.Log(), "Bravarex", "1.0.0", "Beta", "14", "10.0");
            return new Store<AppState>(reducer.RootReducer, aSettings.ToAppState(), aMiddlewares);
        }

        /// <summary>Builds a manager that takes the store from the container (as App registers it), then puts back the app's own.</summary>
        public static T WithStore<T>(IStore<AppState> aStore, Func<T> aBuild)
        {
            var had = Mvx.IoCProvider.TryResolve<IStore<AppState>>(out var previous);
            Mvx.IoCProvider.RegisterSingleton(aStore);
            try { return aBuild(); }
            finally { if (had) Mvx.IoCProvider.RegisterSingleton(previous); }
        }

        public void Dispose() => Directory.Delete(iFolder, true);
    }
}
