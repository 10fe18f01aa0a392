/*
 * Creates, shares and removes the DataController instances behind list, match and browse views,
 * each keyed by a string id built from the endpoint id plus a tag id or datum id. Every
 * GetOrCreate call builds its id, then GetOrCreateController either reuses the controller already
 * registered under that id or runs the supplied constructor and registers the new one, and in both
 * cases adds the caller's watcher. When a controller loses its last watcher, its RemoveWatcher
 * calls RemoveController, which unregisters and disposes it. Every read and write of the
 * controller dictionary happens under lockObj, except in Dispose.
 */
using CyreTro.Os.App;
using meldaTo;
using Redux;
using System.Text;

namespace bravarex.Core.Common.Snapshots.DataControllers;

public class DataControllerFactory : IDataControllerFactory
{
    /// <summary>
    /// Example ids: a list on endpoint "ep" with tag "t" gives "endpoint-session::ep~t". A match
    /// gives "endpoint-session::Match~ep~t". A browse on endpoint "ep" with a null datum gives
    /// "endpoint-session::Browse~ep~root".
    /// </summary>
    public const string kSessionIdFormat = "endpoint-session::{0}";

    private readonly ILog log;
    private readonly object lockObj;

    private readonly IStore<AppState> store;
    private readonly IWatchableThread thread;
    private readonly ILocalisedTextProvider textProvider;

    /// <summary>
    /// One controller per id, so callers asking with the same endpoint and tag, or the same
    /// endpoint and datum, share one instance and its session.
    /// </summary>
    private readonly Dictionary<string, DataController> controllers;
    private readonly IEndpointAvailabilityManager endpointAvailabilityManager;

    public DataControllerFactory(ILog log, IStore<AppState> store, IWatchableThread thread, ILocalisedTextProvider textProvider, IEndpointAvailabilityManager endpointAvailabilityManager)
    {
        this.log = log;
        this.store = store;
        this.thread = thread;
        this.textProvider = textProvider;
        this.endpointAvailabilityManager = endpointAvailabilityManager;

        lockObj = new object();
        controllers = new Dictionary<string, DataController>();
    }

    public IDataController GetOrCreateList(string endpointId, ITag tag, IUpdateableSessionModel<IMediaDatum> snapshotWatcher, Action<Exception> errorCallback)
    {
        var controllerId = CreateListId(tag, endpointId);
        return GetOrCreateController(controllerId, () =>
        {
            return new ListDataController(controllerId, endpointId, log, this, endpointAvailabilityManager, tag, GetLocale(), errorCallback, thread);
        }, snapshotWatcher);
    }

    public IDataController GetOrCreateMatch(string endpointId, ITag tag, ITag associatedSearchTab, IUpdateableSessionModel<IMediaDatum> snapshotWatcher, Action<Exception> errorCallback)
    {
        var controllerId = CreateMatchId(tag, endpointId);
        return GetOrCreateController(controllerId, () =>
        {
            return new MatchDataController(controllerId, endpointId, log, this, endpointAvailabilityManager, store, associatedSearchTab, tag, GetLocale(), errorCallback, thread);
        }, snapshotWatcher);
    }

    public IDataController GetOrCreateBrowse(string endpointId, IMediaDatum datum, IUpdateableSessionModel<IMediaDatum> snapshotWatcher, Action<Exception> errorCallback)
    {
        var controllerId = CreateBrowseId(datum, endpointId);
        return GetOrCreateController(controllerId, () =>
        {
            return new BrowseDataController(controllerId, endpointId, log, this, endpointAvailabilityManager, store, datum, GetLocale(), errorCallback, thread);
        }, snapshotWatcher);
    }

    /// <summary>
    /// Unknown ids are ignored. The controller is disposed after the lock is released, so the
    /// factory lock is held only while the dictionary changes.
    /// </summary>
    public void RemoveController(string controllerId)
    {
        DataController controller = null;

        lock (lockObj)
        {
            if (controllers.TryGetValue(controllerId, out controller))
            {
                controllers.Remove(controllerId);
            }
        }

        controller?.Dispose();
    }

    /// <summary>
    /// The factory lock is taken first, then the controller's own lock inside AddWatcher;
    /// RemoveWatcher releases its lock before calling RemoveController, so the two locks never nest
    /// the other way round. The factory function runs only for a new id, so a later caller's error
    /// callback is not attached to an existing controller.
    /// </summary>
    private IDataController GetOrCreateController(string controllerId, Func<DataController> factoryFunc, IUpdateableSessionModel<IMediaDatum> snapshotWatcher)
    {
        lock (lockObj)
        {
            if (!controllers.TryGetValue(controllerId, out DataController controller))
            {
                controller = factoryFunc.Invoke();
                controllers.Add(controllerId, controller);
            }

            controller.AddWatcher(snapshotWatcher);
            return controller;
        }
    }

    /// <summary>
    /// Reads the provider's language each time a new controller is built and wraps it in a
    /// one-element array; controllers that already exist are not given the new value.
    /// </summary>
    private string[] GetLocale()
    {
        return new[] { textProvider.Language };
    }


    private static string CreateBrowseId(IMediaDatum datum, string endpointId)
    {
        return string.Format(kSessionIdFormat, string.Join("~", "Browse", endpointId, datum?.Id ?? "root"));
    }

    private static string CreateListId(ITag tag, string endpointId)
    {
        return string.Format(kSessionIdFormat, string.Join("~", endpointId, tag.Id));
    }

    private static string CreateMatchId(ITag tag, string endpointId)
    {
        return string.Format(kSessionIdFormat, string.Join("~", "Match", endpointId, tag.Id));
    }

    internal int ActiveSessionCount
    {
        get
        {
            lock (lockObj)
            {
                return controllers.Keys.Count;
            }
        }
    }

    /// <summary>
    /// ToArray copies the keys while the lock is held, so the returned list can be enumerated later
    /// without racing concurrent adds or removes.
    /// </summary>
    internal IReadOnlyList<string> ActiveSessionKeys
    {
        get
        {
            lock (lockObj)
            {
                return controllers.Keys.ToArray();
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Any controller still registered at this point counts as leaked: its id is written to the log
    /// and the assert fires. This method does not dispose those controllers.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // ReSharper disable once InvertIf
        if (disposing && controllers.Count > 0)
        {
            var log = new StringBuilder();
            log.AppendLine("Leaked sessions:");

            foreach (var key in controllers.Keys)
            {
                log.AppendLine($"   {key}");
            }

            this.log.With(nameof(DataControllerFactory), nameof(Dispose)).Write(log.ToString());
            Do.Assert(false, "Leaked endpoint sessions. See log for more details");
        }
    }
}
