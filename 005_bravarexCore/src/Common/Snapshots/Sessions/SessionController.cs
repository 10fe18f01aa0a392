/*
 * Lazily opens one endpoint session and keeps the session model fed with its snapshots.
 * GenerateSnapshot queues GetSnapshotFromEndpoint on the watched thread. The first pass only
 * starts session creation. The creation callback stores the session and queues a second pass,
 * which lets the subclass's FetchSnapshotFrom load data. OnSnapshotFetched then pushes the
 * session's current snapshot into the model. A shared dispose handler gates every callback after
 * Dispose.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots.Sessions;

internal abstract class SessionController : ISessionController
{
    public const string kSessionIdFormat = "endpoint-session::{0}";
    
    private readonly string sessionId;
    private readonly string[] sessionLocale;
    
    private readonly IWatchableThread thread;
    private readonly IProxyMediaEndpoint endpoint;
    private readonly DisposeHandler disposeHandler;
    
    private readonly Action<Exception> onErrorCallback;
    private readonly IUpdateableSessionModel<IMediaDatum> sessionModel;

    /// <summary>
    /// Set before CreateSession so a second request made while the first is still pending does not
    /// open another session.
    /// </summary>
    private bool sessionCreationInProgress;
    private IMediaEndpointSession session;


    public abstract string CacheId { get; }
    
    public abstract void FetchSnapshotFrom(IMediaEndpointSession session, Action onSnapshotFetched);


    public SessionController(
        string id, 
        IUpdateableSessionModel<IMediaDatum> sessionModel, 
        IProxyMediaEndpoint endpoint,
        string[] locale,
        Action<Exception> onErrorCallback,
        IWatchableThread thread)
    {
        sessionId = id;

        this.thread = thread;
        this.endpoint = endpoint;
        sessionLocale = locale;
        this.sessionModel = sessionModel;
        this.onErrorCallback = onErrorCallback;

        session = null;
        sessionCreationInProgress = false;
        disposeHandler = new DisposeHandler();
    }


    /// <summary>
    /// Until a session exists, these members return empty lists, zero or false instead of throwing.
    /// </summary>
    public IReadOnlyList<EMediaEndpointSessionCapabilities> Capabilities => session?.Capabilities ?? Array.Empty<EMediaEndpointSessionCapabilities>();

    public int MaxItemCountForSortingAndFiltering => session?.MaxItemCountForSortingAndFiltering ?? 0;

    public IReadOnlyList<ITag> SortingOptions => session?.SortingOptions ?? Array.Empty<ITag>();

    public bool Sort(ITag tag)
    {
        return session?.Sort(tag) ?? false;
    }

    public bool Filter(string query)
    {
        return session?.Filter(query) ?? false;
    }


    public void GenerateSnapshot()
    {
        thread.ScheduleWhenNotDisposed(disposeHandler, GetSnapshotFromEndpoint);
    }


    private void UpdateSnapshot(IWatchableSnapshot<IMediaDatum> snapshot)
    {
        sessionModel.UpdateSnapshot(snapshot);
    }
        
    
    private void GetSnapshotFromEndpoint()
    {
        if (session is null)
        {
            // A pending request is dropped here, but creation ends by calling GenerateSnapshot, so
            // one fetch still follows.
            if (sessionCreationInProgress)
            {
                return;
            }
                
            sessionCreationInProgress = true;

            try
            {
                endpoint.CreateSession(sessionId, OnSessionCreatedCallback, sessionLocale);
            }
            catch (Exception exception)
            {
                // Failures thrown synchronously by CreateSession go to the error callback rather
                // than to the caller.
                onErrorCallback.Invoke(exception);
            }
            
            return;
        }
            
        FetchSnapshotFrom(session, OnSnapshotFetched);
    }


    private void OnSessionCreatedCallback(IMediaEndpointSession session)
    {
        // If we're disposed...
        if (!disposeHandler.WhenNotDisposed(
                () =>
                {
                    if (session is null)
                    {
                        onErrorCallback.Invoke(new Exception("Failed to create an endpoint session."));
                        return;
                    }

                    this.session = session;
                    // Errors raised later by the session go to the same callback as creation
                    // failures.
                    this.session.Error = onErrorCallback;

                    // This second pass finds the stored session and goes on to FetchSnapshotFrom.
                    GenerateSnapshot();
                })
        )
        {
            // The session arrived after disposal, and nothing else holds it, so it is released
            // here.
            session?.Dispose();
        };
    }


    private void OnSnapshotFetched()
    {
        disposeHandler.WhenNotDisposed(() =>
        {
            UpdateSnapshot(session.Snapshot);
        });
    }


    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
        
        
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }
                
        // Disposed first, so callbacks that arrive later skip their work.
        disposeHandler.Dispose();

        // Dispose of any session we own.
        thread.Execute(() =>
        {
            // Cleared on the watched thread, where the fetch steps also read the session.
            session?.Dispose();
            session = null;
        });
    }
}
