using System;
using System.Threading.Tasks;
using MvvmCross;
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots.Sessions;

/// <summary>
/// Resolves single items by ID through a short-lived session created and disposed for each lookup.
/// </summary>
internal class SessionFetchByIdController : IDisposable
{
    /// <summary>
    /// Endpoint name, fetch type and ID together make a distinct session ID for each lookup.
    /// </summary>
    private const string kSessionIdFormat = "endpoint-session::{0}/{1}/{2}";
        
    private readonly IWatchableThread thread;
    private readonly IProxyMediaEndpoint endpoint;
    private readonly ILocalisedTextProvider textProvider;
    private bool disposed;

        
    public SessionFetchByIdController(IProxyMediaEndpoint endpoint, IWatchableThread thread = null, ILocalisedTextProvider textProvider = null)
    {
        this.endpoint = endpoint;
        this.textProvider = textProvider ?? Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
        this.thread = thread ?? Mvx.IoCProvider.Resolve<IWatchableThread>();
    }
        
    /// <summary>
    /// Used to resolve an external ID, or internal ID to actual information that is suitable for playback etc.
    ///
    /// This indirect approach (over creating a valid session) is used to support use cases where you are to fetch additional information
    /// about an for example <see cref="IMediaCodecList"/>,
    ///  <see cref="IMediaArtistList"/>,
    ///  <see cref="IMediaArtist"/>,
    ///  <see cref="IMediaTrackList"/>,
    ///  <see cref="IMediaAlbumList"/>,
    ///  <see cref="IMediaAlbum"/>,
    ///  <see cref="IMediaGenre"/>,
    ///  <see cref="IMediaTrack"/>
    /// based on it's ID. This can be done by the URL that is resolved from the web as part of Credits etc for an album.
    ///
    /// You can do this by creating a session with the constructed session ID, cast it to <see cref="IFetchByIdSupportingMediaEndpointSession"/>
    /// and call <see cref="IFetchByIdSupportingMediaEndpointSession.FetchById"/>.
    ///
    /// Note that on some media services (like Tidal) some ID types are joined together, in these cases it might not be obvious whether the service
    /// supports them. You should do a fetch of each, before falling back to inverse.
    /// </summary>
    /// <typeparam name="T">The type of object expected to be returned from the endpoint.</typeparam>
    /// <param name="type">The <see cref="EFetchByIdType"/></param>
    /// <param name="id">The ID to try to fetch.</param>
    /// <param name="onDatumFetchedCallback">Called when the datum is fetched by the endpoint.</param>
    public Task FetchDatumById(EFetchByIdType type, string id, Action<IMediaDatum> onDatumFetchedCallback)
    {
        // The returned task completes with true on success, is cancelled, or faults with the
        // unwrapped fetch exception.
        var taskSource = new TaskCompletionSource<bool>();

        endpoint.CreateSession(
            string.Format(kSessionIdFormat, endpoint.Name, type.ToString(), id),
            createdSesh =>
            {
                Do.Assert(createdSesh is not null, "Failed to create session");
                if (disposed)
                {
                    // Disposed before the session arrived, so the session is released at once, the
                    // task is cancelled and the callback is not invoked.
                    createdSesh.Dispose();
                    taskSource.TrySetCanceled();
                    return;
                }
                
                // Only supported endpoints/sessions support the fetch by session ID protocol.
                if (createdSesh is IFetchByIdSupportingMediaEndpointSession s)
                {
                    // The continuation runs on whichever thread completes FetchById. The datum
                    // callback runs before the task completes.
                    s.FetchById(type, id).ContinueWith(
                        task =>
                        {
                            if (task.IsCanceled)
                            {
                                taskSource.TrySetCanceled();
                            }
                            else if (task.IsFaulted)
                            {
                                taskSource.TrySetException(task.Exception.GetBaseException());
                            }
                            else
                            {
                                onDatumFetchedCallback.Invoke(task.Result);
                                taskSource.TrySetResult(true);
                            }
                            
                            // In every outcome the session is disposed on the watchable thread,
                            // after the task has been settled.
                            thread.Execute(() =>
                            {
                                s.Dispose();
                            });
                        }, TaskContinuationOptions.ExecuteSynchronously);                          
                }
                else
                {
                    Do.Assert("Session must implement IFetchByIdSupportingMediaEndpointSession");
                    createdSesh?.Dispose();
                    taskSource.TrySetCanceled();
                }
            },
            new [] { textProvider.Language });

        return taskSource.Task;
    }
    
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }


    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The flag is only checked when a session arrives. Lookups whose fetch has already
            // started still run to completion.
            disposed = true;
        }
    }
}
