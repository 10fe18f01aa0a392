/*
 * Wraps a session's REST calls for a cloud playlist service: it creates, reads, renames and
 * deletes playlists, and adds, moves, deletes and pages through their items. Each public method
 * builds a request and sends it through ExecuteRequest, which links the caller's token with a
 * client-wide token. It then chains a logging continuation and a continuation that reads the
 * response and calls Deserialize(this) on the returned models. Listing and window reads return
 * snapshots. A first request supplies the data or the total count, and later page reads rebuild
 * the request from a stored factory and report through callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.CloudPlaylist.Models;
using CyreTro.CloudPlaylist.Sessions;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.CloudPlaylist.Clients
{
    public class CloudPlaylistClient : IDisposable
    {
        /// <summary>
        /// Logger from which LogResult derives a per-call log scoped by the class name and the
        /// method name.
        /// </summary>
        private readonly ILog log;
        /// <summary>
        /// Sends every request. Dispose also disposes it, so the client owns the session once
        /// constructed.
        /// </summary>
        private readonly CloudPlaylistSession cloudPlaylistSession;
        /// <summary>
        /// ExecuteRequest links this source into every request's token. Dispose cancels it, which
        /// cancels all requests still in flight.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        public const string kCloudPlaylistRoot = "api.cloudplaylists.example";

        /// <summary>
        /// Exposes the client-wide token, so code holding the client can stop its work once the
        /// client is disposed.
        /// </summary>
        internal CancellationToken CancellationToken => this.cancellationTokenSource.Token;

        /// <summary>
        /// Stores the session and logger without checks. A null log fails only when LogResult first
        /// runs.
        /// </summary>
        public CloudPlaylistClient(CloudPlaylistSession playlistSession, ILog log)
        {
            this.log = log;
            this.cloudPlaylistSession = playlistSession;
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// GetListSnapshot invokes the request factory once and sends the request. The identity
        /// cast works because list elements are deserialized as PlaylistSummary and returned as
        /// IPlaylistSummary. The query asks for the list sorted by modification.
        /// </summary>
        public Task<ISnapshot<IPlaylistSummary>> GetPlaylists(CancellationToken cancellationToken)
        {
            Func<IRestRequest> requestFunction = () => RestRequest
                .Get()
                .WithUrl("playlists/")
                .AddQueryString("sortBy", "modified");

            return this.GetListSnapshot<PlaylistSummary, IPlaylistSummary>(requestFunction, p => p, cancellationToken);
        }

        /// <summary>
        /// Sends the items as the JSON body and the name as a query parameter. If the caller's
        /// token is cancelled before a continuation starts, that continuation is skipped and the
        /// returned task ends Canceled, so the log line may not be written.
        /// </summary>
        public Task<IPlaylistSummary> AddPlaylist(string playlistName, List<PlayableItem> items, CancellationToken cancellationToken)
        {
            IRestRequest request = RestRequest
                .Post()
                .WithUrl("playlists/")
                .AddToRequestBodyJson(items)
                .AddQueryString("name", playlistName);

            // The first continuation logs every outcome and returns the response task itself.
            // Unwrap then gives a task that ends in the same state as the request. The second
            // continuation rethrows the request's own exception, so a faulted request leaves the
            // returned task Faulted with that exception as well as logging it.
            return this.ExecuteRequest<PlaylistSummary>(request, cancellationToken)
                .ContinueWith(responseTask =>
                {
                    this.LogResult(nameof(AddPlaylist), responseTask, $"Created new playlist with {items.Count()} items(s)", "Failed to create new playlist");
                    return responseTask;
                }, cancellationToken)
                .Unwrap()
                .ContinueWith(responseTask =>
                {
                    // Once the request has completed, GetResult returns the response.
                    // Deserialize(this) is then called on the returned model with this client
                    // before the model is handed out.
                    var playlist = responseTask.GetAwaiter().GetResult().Data;
                    playlist.Deserialize(this);
                    return (IPlaylistSummary)playlist;
                }, cancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Reads the current playlist by id alone, with no version segment in the URL.
        /// </summary>
        public Task<IPlaylistSummary> GetPlaylist(Guid playlistId, CancellationToken cancellationToken)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl("playlists/{id}/")
                .AddUrlSegment("id", playlistId.ToString());

            return this.ExecuteRequest<PlaylistSummary>(request, cancellationToken)
                .ContinueWith(responseTask =>
                {
                    this.LogResult(nameof(GetPlaylist), responseTask, $"Retrieved playlist '{playlistId}'", $"Failed to retrieve playlist '{playlistId}'");
                    return responseTask;
                }, cancellationToken)
                .Unwrap()
                .ContinueWith(responseTask =>
                {
                    // Unlike the versioned read, this overload turns an unsuccessful status into
                    // an InvalidOperationException carrying the status code. GetResult rethrows a
                    // fault or cancellation first, so reading Result afterwards cannot block or
                    // throw.
                    if (!responseTask.GetAwaiter().GetResult().WasSuccess)
                    {
                        throw new InvalidOperationException($"Failed to retrieve playlist '{playlistId}': {responseTask.Result.StatusCode}");
                    }
                    var playlist = responseTask.Result.Data;
                    playlist.Deserialize(this);
                    return (IPlaylistSummary)playlist;
                }, cancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Reads one specific version of a playlist. Its log lines use the same GetPlaylist name
        /// and message text as the unversioned overload.
        /// </summary>
        public Task<IPlaylistSummary> GetPlaylist(Guid playlistId, Guid versionId, CancellationToken cancellationToken)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl("playlists/{id}/{version}/")
                .AddUrlSegment("id", playlistId.ToString())
                .AddUrlSegment("version", versionId.ToString());

            return this.ExecuteRequest<PlaylistSummary>(request, cancellationToken)
                .ContinueWith(responseTask =>
                {
                    this.LogResult(nameof(GetPlaylist), responseTask, $"Retrieved playlist '{playlistId}'", $"Failed to retrieve playlist '{playlistId}'");
                    return responseTask;
                }, cancellationToken)
                .Unwrap()
                .ContinueWith(responseTask =>
                {
                    var playlist = responseTask.GetAwaiter().GetResult().Data;
                    playlist.Deserialize(this);
                    return (IPlaylistSummary)playlist;
                }, cancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Returns the response's WasSuccess, which is false for a response that completed without
        /// success. A faulted request makes the returned task fault instead, because GetResult
        /// rethrows.
        /// </summary>
        public Task<bool> DeletePlaylist(Guid playlistId, Guid versionId, CancellationToken cancellationToken)
        {
            IRestRequest request = RestRequest.Delete()
                .WithUrl("playlists/{id}/{version}/")
                .AddUrlSegment("id", playlistId.ToString())
                .AddUrlSegment("version", versionId.ToString());

            // Uses the non-generic ExecuteRequest because no body is read from this response.
            return this.ExecuteRequest(request, cancellationToken)
                .ContinueWith(responseTask =>
                {
                    this.LogResult(nameof(DeletePlaylist), responseTask, $"Deleted playlist '{playlistId}'", $"Failed to delete playlist '{playlistId}'");
                    return responseTask;
                }, cancellationToken)
                .Unwrap()
                .ContinueWith(responseTask => responseTask.GetAwaiter().GetResult().WasSuccess, cancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Renames by id alone, using PATCH with the name as a query parameter, and returns the
        /// summary sent back.
        /// </summary>
        public Task<IPlaylistSummary> UpdatePlaylistName(Guid playlistId, string name, CancellationToken cancellationToken)
        {
            IRestRequest request = RestRequest.Patch()
                .WithUrl("playlists/{id}/")
                .AddUrlSegment("id", playlistId.ToString())
                .AddQueryString("name", name);

            return this.ExecuteRequest<PlaylistSummary>(request, cancellationToken)
                .ContinueWith(responseTask =>
                {
                    this.LogResult(nameof(UpdatePlaylistName), responseTask, $"Updated name of playlist '{playlistId}'", $"Failed to update name of playlist '{playlistId}'");
                    return responseTask;
                }, cancellationToken)
                .Unwrap()
                .ContinueWith(responseTask =>
                {
                    var playlist = responseTask.GetAwaiter().GetResult().Data;
                    playlist.Deserialize(this);
                    return (IPlaylistSummary)playlist;
                }, cancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Moves the items at indexesToMove so they follow moveAfterIndex in the given version. How
        /// the index sequence is written into the query is left to AddQueryString.
        /// </summary>
        public Task<IPlaylistSummary> MovePlayableItemsInPlaylist(Guid playlistId, Guid versionId, IEnumerable<int> indexesToMove, int moveAfterIndex, CancellationToken cancellationToken)
        {
            IRestRequest request = RestRequest.Put()
                .WithUrl("playlists/{id}/{version}/items/")
                .AddUrlSegment("id", playlistId.ToString())
                .AddUrlSegment("version", versionId.ToString())
                .AddQueryString("afterIndex", moveAfterIndex)
                .AddQueryString("indexes", indexesToMove);

            return this.ExecuteRequest<PlaylistSummary>(request, cancellationToken)
                .ContinueWith(responseTask =>
                {
                    // This first continuation takes no token, so the log line is written even
                    // after the caller cancels. The count walks indexesToMove again.
                    this.LogResult(nameof(MovePlayableItemsInPlaylist), responseTask, $"Moved {indexesToMove.Count()} item(s) in playlist '{playlistId}'", $"Failed to move item(s) in playlist '{playlistId}'");
                    return responseTask;
                })
                .Unwrap()
                .ContinueWith(responseTask =>
                {
                    var playlist = responseTask.GetAwaiter().GetResult().Data;
                    playlist.Deserialize(this);
                    return (IPlaylistSummary)playlist;
                }, cancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Posts the items as JSON into the given version. The request object is mutable: the cast
        /// to IRestRequestBuilder adds afterIndex to it only when a position is given, so a null
        /// addAfterIndex sends no afterIndex parameter.
        /// </summary>
        public Task<IPlaylistSummary> AddPlayableItemsToPlaylist(Guid playlistId, Guid versionId, List<PlayableItem> items, int? addAfterIndex, CancellationToken cancellationToken)
        {
            IRestRequest request = RestRequest.Post()
                .WithUrl("playlists/{id}/{version}/items/")
                .AddUrlSegment("id", playlistId.ToString())
                .AddUrlSegment("version", versionId.ToString())
                .AddToRequestBodyJson(items);

            if (addAfterIndex.HasValue)
            {
                ((IRestRequestBuilder)request).AddQueryString("afterIndex", addAfterIndex);
            }

            return this.ExecuteRequest<PlaylistSummary>(request, cancellationToken)
                .ContinueWith(responseTask =>
                {
                    this.LogResult(nameof(AddPlayableItemsToPlaylist), responseTask, $"Added {items.Count()} item(s) to playlist '{playlistId}'", $"Failed to add item(s) to playlist '{playlistId}'");
                    return responseTask;
                }, cancellationToken)
                .Unwrap()
                .ContinueWith(responseTask =>
                {
                    var playlist = responseTask.GetAwaiter().GetResult().Data;
                    playlist.Deserialize(this);
                    return (IPlaylistSummary)playlist;
                }, cancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
        }



        /// <summary>
        /// Delegates to the full overload with no existing snapshot.
        /// </summary>
        public Task<ISnapshot<IPlaylistWindow>> GetPlaylistWindow(Guid playlistId, Guid versionId, EGroupedPlayableItemFormat format, CancellationToken cancellationToken)
        {
            return this.GetPlaylistWindow(playlistId, versionId, format, null, cancellationToken);
        }

        public Task<ISnapshot<IPlaylistWindow>> GetPlaylistWindow(Guid playlistId, Guid versionId, EGroupedPlayableItemFormat format, Snapshot<PlaylistWindow, IPlaylistWindow> existingSnapshot, CancellationToken cancellationToken)
        {
            // The format enum is converted to its query string once. The factory captures that
            // string and reuses it for every page read.
            string formatString = GroupedPlayableItemFormat.GetFormatStringFromDescription(format);
            Func<IRestRequest> requestFunction = () => RestRequest.Get()
                .WithUrl("playlists/{id}/{version}/items/")
                .AddUrlSegment("id", playlistId.ToString())
                .AddUrlSegment("version", versionId.ToString())
                .AddQueryString("format", formatString);

            return this.GetPlaylistWindowSnapshotAsync(requestFunction, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IGroupedPlayableItem>> GetPlaylistWindowItemsOnly(Guid playlistId, Guid versionId, EGroupedPlayableItemFormat format, CancellationToken cancellationToken, Func<Guid, bool> versionCompareFunc)
        {
            return this.GetPlaylistWindowItemsOnly(playlistId, versionId, format, null, cancellationToken, versionCompareFunc);
        }

        /// <summary>
        /// Versioned items-only read. Every page is fetched from this version's URL, and
        /// versionCompareFunc is handed to each page read.
        /// </summary>
        public Task<ISnapshot<IGroupedPlayableItem>> GetPlaylistWindowItemsOnly(Guid playlistId, Guid versionId, EGroupedPlayableItemFormat format, Snapshot<PlaylistWindow, IGroupedPlayableItem> existingSnapshot, CancellationToken cancellationToken, Func<Guid, bool> versionCompareFunc)
        {
            string formatString = GroupedPlayableItemFormat.GetFormatStringFromDescription(format);
            Func<IRestRequest> requestFunction = () => RestRequest.Get()
                .WithUrl("playlists/{id}/{version}/items/")
                .AddUrlSegment("id", playlistId.ToString())
                .AddUrlSegment("version", versionId.ToString())
                .AddQueryString("format", formatString);

            return this.GetPlaylistWindowSnapshotItemsOnlyAsync(requestFunction, existingSnapshot, cancellationToken, versionCompareFunc);
        }

        public Task<ISnapshot<IGroupedPlayableItem>> GetPlaylistWindowItemsOnly(Guid playlistId, EGroupedPlayableItemFormat format, CancellationToken cancellationToken, Func<Guid, bool> versionCompareFunc)
        {
            return this.GetPlaylistWindowItemsOnly(playlistId, format, null, cancellationToken, versionCompareFunc);
        }

        /// <summary>
        /// Unversioned items-only read. Pages come from the playlist's current items, so the
        /// caller's versionCompareFunc is how a change between page reads is caught.
        /// </summary>
        public Task<ISnapshot<IGroupedPlayableItem>> GetPlaylistWindowItemsOnly(Guid playlistId, EGroupedPlayableItemFormat format, Snapshot<PlaylistWindow, IGroupedPlayableItem> existingSnapshot, CancellationToken cancellationToken, Func<Guid, bool> versionCompareFunc)
        {
            string formatString = GroupedPlayableItemFormat.GetFormatStringFromDescription(format);
            Func<IRestRequest> requestFunction = () => RestRequest.Get()
                .WithUrl("playlists/{id}/items/")
                .AddUrlSegment("id", playlistId.ToString())
                .AddQueryString("format", formatString);

            return this.GetPlaylistWindowSnapshotItemsOnlyAsync(requestFunction, existingSnapshot, cancellationToken, versionCompareFunc);
        }



        /// <summary>
        /// Deletes the items at the given indexes in one version and returns the updated summary.
        /// As in the move call, the index sequence is walked again for the log line.
        /// </summary>
        public Task<IPlaylistSummary> DeletePlayableItemsFromPlaylist(Guid playlistId, Guid versionId, IEnumerable<int> indexesToDelete, CancellationToken cancellationToken)
        {
            IRestRequest request = RestRequest.Delete()
                .WithUrl("playlists/{id}/{version}/items/")
                .AddUrlSegment("id", playlistId.ToString())
                .AddUrlSegment("version", versionId.ToString())
                .AddQueryString("indexes", indexesToDelete);

            return this.ExecuteRequest<PlaylistSummary>(request, cancellationToken)
                .ContinueWith(responseTask =>
                {
                    this.LogResult(nameof(DeletePlayableItemsFromPlaylist), responseTask, $"Deleted {indexesToDelete.Count()} item(s) from playlist '{playlistId}'", $"Failed to delete item(s) from playlist '{playlistId}'");
                    return responseTask;
                }, cancellationToken)
                .Unwrap()
                .ContinueWith(responseTask =>
                {
                    var playlist = responseTask.GetAwaiter().GetResult().Data;
                    playlist.Deserialize(this);
                    return (IPlaylistSummary)playlist;
                }, cancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Links the client-wide and caller tokens so either Dispose or the caller can cancel the
        /// request. The linked source must live until the request ends, so a continuation that runs
        /// for every outcome disposes it, not a using block. After Dispose, reading the client
        /// source's Token throws ObjectDisposedException, so no new request can start.
        /// </summary>
        private Task<IRestResponse<T>> ExecuteRequest<T>(IRestRequest request, CancellationToken cancellationToken)
        {
            CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(this.cancellationTokenSource.Token, cancellationToken);

            Task<IRestResponse<T>> task = this.cloudPlaylistSession.Execute<T>(request, linkedSource.Token);
            task.ContinueWith(_ => linkedSource.Dispose(), TaskScheduler.Default);
            return task;
        }

        /// <summary>
        /// Same linking and disposal as the generic overload, for requests whose response body is
        /// not read.
        /// </summary>
        private Task<IRestResponse> ExecuteRequest(IRestRequest request, CancellationToken cancellationToken)
        {
            CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(this.cancellationTokenSource.Token, cancellationToken);

            Task<IRestResponse> task = this.cloudPlaylistSession.Execute(request, linkedSource.Token);
            task.ContinueWith(_ => linkedSource.Dispose(), TaskScheduler.Default);
            return task;
        }

        /// <summary>
        /// Sends a first request to learn TotalItems and builds a snapshot whose page reader
        /// rebuilds the request from requestFunction. A non-OK status returns null rather than
        /// throwing, while a fault or cancellation throws out of the await.
        /// </summary>
        private async Task<ISnapshot<IPlaylistWindow>> GetPlaylistWindowSnapshotAsync(Func<IRestRequest> requestFunction, ISnapshot<IPlaylistWindow> existingSnapshot, CancellationToken cancellationToken)
        {
            IRestRequest request = requestFunction.Invoke();

            ISnapshot<IPlaylistWindow> snapshot = null;

            IRestResponse<PlaylistWindow> playlistResponse = await this.ExecuteRequest<PlaylistWindow>(request, cancellationToken);
            if (playlistResponse.StatusCode == HttpStatusCode.OK)
            {
                PlaylistWindow playlistFromServer = playlistResponse.Data;
                // playlistFromServer and playlistResponse.Data are the same object, so that one
                // object is deserialized here.
                playlistResponse.Data.Deserialize(this);

                // Local function in the shape the snapshot expects for its reader. It captures
                // requestFunction, so each page read starts from a freshly built request.
                void PlaylistWindowFunc(uint indexToStartReadingAt, uint numItemsToReturn, CancellationToken clientCancellationToken, Action<IFragment<IPlaylistWindow>> callbackToReturnResults, Action<Exception> errorCallback, Action modifiedCallback)
                {
                    this.ReadPlaylistWindow(requestFunction, indexToStartReadingAt, numItemsToReturn, clientCancellationToken, callbackToReturnResults, errorCallback, modifiedCallback);
                }

                // TotalItems is expected to be non-negative. For example, a window reporting 250
                // items gives a snapshot sized 250, but the unchecked cast to uint would turn -1
                // into 4294967295.
                snapshot = new Snapshot<PlaylistWindow, IPlaylistWindow>((uint)playlistFromServer.TotalItems, PlaylistWindowFunc);
            }

            return snapshot;
        }

        /// <summary>
        /// Same first-request flow as the window version, but the snapshot yields grouped items.
        /// versionCompareFunc is passed to every page read.
        /// </summary>
        private async Task<ISnapshot<IGroupedPlayableItem>> GetPlaylistWindowSnapshotItemsOnlyAsync(Func<IRestRequest> requestFunction, ISnapshot<IGroupedPlayableItem> existingSnapshot, CancellationToken cancellationToken, Func<Guid, bool> versionCompareFunc)
        {
            IRestRequest request = requestFunction.Invoke();

            ISnapshot<IGroupedPlayableItem> snapshot = null;

            IRestResponse<PlaylistWindow> playlistResponse = await this.ExecuteRequest<PlaylistWindow>(request, cancellationToken);
            if (playlistResponse.StatusCode == HttpStatusCode.OK)
            {
                PlaylistWindow playlistFromServer = playlistResponse.Data;
                playlistResponse.Data.Deserialize(this);

                void PlaylistWindowFunc(uint indexToStartReadingAt, uint numItemsToReturn, CancellationToken clientCancellationToken, Action<IFragment<IGroupedPlayableItem>> callbackToReturnResults, Action<Exception> errorCallback, Action modifiedCallback)
                {
                    this.ReadPlaylistWindowItemsOnly(requestFunction, indexToStartReadingAt, numItemsToReturn, clientCancellationToken, callbackToReturnResults, errorCallback, modifiedCallback, versionCompareFunc);
                }

                snapshot = new Snapshot<PlaylistWindow, IGroupedPlayableItem>((uint)playlistFromServer.TotalItems, PlaylistWindowFunc);
            }

            return snapshot;
        }

        /// <summary>
        /// Sends the list request and logs it. On success it deserializes every element with this
        /// client, then wraps the list in a ListSnapshot that converts elements through
        /// castFunction. An unsuccessful status throws InvalidOperationException with the status
        /// code, and an empty list gives an empty snapshot.
        /// </summary>
        private Task<ISnapshot<TDest>> GetListSnapshot<TSource,TDest>(Func<IRestRequest> requestFunction, Func<TSource, TDest> castFunction, CancellationToken cancellationToken)
            where TSource : IDeserializable<CloudPlaylistClient>
        {
            IRestRequest request = requestFunction.Invoke();

            return this.ExecuteRequest<List<TSource>>(request, cancellationToken)
                .ContinueWith(responseTask =>
                {
                    // Log lines carry GetListSnapshot as the method name, not the public caller's
                    // name.
                    this.LogResult(nameof(GetListSnapshot), responseTask, $"Retrieved list of {typeof(TSource).Name}", $"Failed to retrieve list of {typeof(TSource).Name}'");

                    return responseTask; ;
                }, cancellationToken)
                .Unwrap()
                .ContinueWith(task =>
                {
                    if (!task.GetAwaiter().GetResult().WasSuccess)
                    {
                        throw new InvalidOperationException($"Failed to retrieve list of {typeof(TSource).Name}: {task.Result.StatusCode}");
                    }
                    var list = task.Result.Data;
                    foreach (var item in list)
                    { item.Deserialize(this); }

                    ISnapshot<TDest> snapshot = new ListSnapshot<TSource, TDest>(list, castFunction);
                    return snapshot;
                }, cancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Reads a page through a fresh request built from requestFunction. No start index or count
        /// is added, so the fragment holds the single returned window placed at
        /// indexToStartReadingAt.
        /// </summary>
        private void ReadPlaylistWindow(Func<IRestRequest> requestFunction, uint indexToStartReadingAt, uint numItemsToReturn, CancellationToken cancellationToken, Action<IFragment<IPlaylistWindow>> callbackToReturnResults, Action<Exception> errorCallback, Action modifiedCallback)
        {
            IRestRequest request = requestFunction.Invoke();

            // The continuation runs for every outcome, so a faulted or cancelled request reaches
            // errorCallback.
            this.ExecuteRequest<PlaylistWindow>(request, cancellationToken)
                .ContinueWith(t =>
                {
                    try {
                        // t.Result throws AggregateException when the request faulted or was
                        // cancelled, which sends control to the catch below.
                        PlaylistWindow playlist = t.Result.Data;

                        List<IPlaylistWindow> listOfItems = new List<IPlaylistWindow> { playlist };
                        Fragment<IPlaylistWindow> fragment = new Fragment<IPlaylistWindow>(indexToStartReadingAt, listOfItems);

                        callbackToReturnResults(fragment);
                    }
                    catch (AggregateException ae)
                    {
                        // Marks every inner exception handled so Handle does not rethrow. Only the
                        // first inner exception reaches errorCallback.
                        ae.Handle((e) =>
                        {
                            return true;
                        });

                        errorCallback(ae.InnerException);
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Adds startIndex and count to the freshly built request, so each call asks only for its
        /// own page. For example, indexToStartReadingAt 40 with numItemsToReturn 20 sends
        /// startIndex=40 and count=20, and the returned items become a fragment starting at 40.
        /// </summary>
        private void ReadPlaylistWindowItemsOnly(Func<IRestRequest> requestFunction, uint indexToStartReadingAt, uint numItemsToReturn, CancellationToken cancellationToken, Action<IFragment<IGroupedPlayableItem>> callbackToReturnResults, Action<Exception> errorCallback, Action modifiedCallback, Func<Guid, bool> versionCompareFunc)
        {
            IRestRequest request = requestFunction.Invoke();

            ((IRestRequestBuilder)request).AddQueryString("startIndex", indexToStartReadingAt);
            ((IRestRequestBuilder)request).AddQueryString("count", numItemsToReturn);

            this.ExecuteRequest<PlaylistWindow>(request, cancellationToken)
                .ContinueWith(t =>
                {
                    try
                    {
                        PlaylistWindow playlistWindow = t.Result.Data;
                        // A response with no data is not delivered. It is reported through
                        // errorCallback together with its status code.
                        if (playlistWindow == null)
                        {
                            errorCallback(new InvalidOperationException($"Failed to read playlist window: {t.Result.StatusCode}"));
                            return;
                        }

                        Guid id = playlistWindow.VersionId;

                        // The caller's version check sees each page's VersionId before that page's
                        // fragment is delivered. A page of another version is not delivered: the
                        // snapshot is reported modified instead.
                        if (!versionCompareFunc(id))
                        {
                            modifiedCallback();
                            return;
                        }

                        Fragment<IGroupedPlayableItem> fragment = new Fragment<IGroupedPlayableItem>(indexToStartReadingAt, playlistWindow.Items);

                        callbackToReturnResults(fragment);
                    }
                    catch (AggregateException ae)
                    {
                        // As in ReadPlaylistWindow, the continuation runs with no token, so a
                        // faulted or cancelled request always surfaces here and reaches
                        // errorCallback.
                        ae.Handle((e) =>
                        {
                            return true;
                        });

                        errorCallback(ae.InnerException);
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);


        }

        /// <summary>
        /// Writes one log line per outcome. Success is tested first and reads Result only after
        /// RanToCompletion, so a faulted or cancelled task is never asked for its Result. A
        /// completed but unsuccessful response falls to the last branch and is logged without an
        /// exception. A fault logs its base exception, and a cancellation logs a new
        /// TaskCanceledException for the task.
        /// </summary>
        private void LogResult<T>(string methodName, Task<T> task, string successMessage, string failureMessage) where T : IRestResponse
        {
            bool success = task.Status == TaskStatus.RanToCompletion && task.Result.WasSuccess;
            ILog cloudPlaylistClientLog = this.log.With(nameof(CloudPlaylistClient), methodName);
            if (success)
            {
                cloudPlaylistClientLog.Write(successMessage);
            }
            else if (task.Exception != null)
            {
                cloudPlaylistClientLog.Write(failureMessage, task.Exception?.GetBaseException());
            }
            else if (task.IsCanceled)
            {
                cloudPlaylistClientLog.Write(failureMessage, new TaskCanceledException(task));
            }
            else
            {
                cloudPlaylistClientLog.Write(failureMessage);
            }
        }

        /// <summary>
        /// Follows the dispose pattern: the work happens in Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancels the client source first, so every request linked to it is cancelled, then
        /// disposes the source and the session. An override should call this base method to keep
        /// that order.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                cloudPlaylistSession.Dispose();
            }
        }
    }
}
