/*
 * Base class for the REST clients. Each instance keeps the session, creates its own RestClient on
 * Settings.QobuzApiEndpoint, and builds a QobuzRestRequestFactory from the same session. Every
 * call goes through ExecuteRequest, which converts the request with QobuzHttpRequest.Create before
 * executing it. The ProcessResponse overloads build a deferred request, execute it, run
 * CheckResponse and then hand the result to an optional callback. GetResults uses one of them to
 * pick a page fragment from the response, and GetSnapshot wraps that first page in a
 * QobuzSnapshot.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.Platform.Collections;
using CyreTro.Os.Remote;

namespace CyreTro.Qobuz.Client
{
	internal abstract class QobuzClient
	{
		/// <summary>
		/// Read from the session on each access, so it reflects the session's current state rather
		/// than a value cached at construction.
		/// </summary>
		public bool IsAuthenticated => iQobuzSession.IsAuthenticated;
		/// <summary>
		/// Built from the same session as iQobuzSession; subclasses pass its methods to GetSnapshot
		/// as deferred request builders.
		/// </summary>
		protected QobuzRestRequestFactory requestFactory;

		readonly IQobuzSession iQobuzSession;
		readonly RestClient restClient;

		protected QobuzClient(QobuzSession aQobuzSession)
		{
			iQobuzSession = aQobuzSession;
			restClient = new RestClient(Settings.QobuzApiEndpoint);
			requestFactory = new QobuzRestRequestFactory(aQobuzSession);
		}

		/// <summary>
		/// Throws before any task is created, so callers of the public methods get the exception
		/// from the call itself, not from the returned task.
		/// </summary>
		protected void CheckAuthentication()
		{
			if (!IsAuthenticated)
				throw new RestRequestException("Client model is not authenticated");
		}

		/// <summary>
		/// Fetches the first page and wraps it with the request and selector, so the snapshot can
		/// fetch further pages. The continuation runs unless that fetch was cancelled, so errors pass through.
		/// </summary>
		protected Task<ISnapshot<TM>> GetSnapshot<T, U, TM>
			(Func<IRestRequest> requestMethod, Func<T, DeserializableFragment<U>> searchMethod, CancellationToken cancellationToken)
			where U : TM
		{
			// GetAwaiter().GetResult() rethrows a faulted fetch's original exception, so the
			// snapshot task faults with that same error; the continuation itself takes no token.
			return GetResults<T, U, TM>(requestMethod, searchMethod, cancellationToken).ContinueWith(t => (ISnapshot<TM>)new QobuzSnapshot<T, U, TM>(requestMethod, t.GetAwaiter().GetResult(), searchMethod), default(CancellationToken), TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
		}

		/// <summary>
		/// Returns the first page both as a list and as a Sequence that carries the fragment's
		/// Total. For 50 items with Total 120, the Sequence is built with 120, not 50. If the
		/// selector or its Items yields null, the list is null and the Sequence gets a null list
		/// and total 0.
		/// </summary>
		protected async Task<Pair<IReadOnlyList<TM>, Sequence<TM>>> GetResults<T, U, TM>
			(Func<IRestRequest> requestMethod, Func<T, DeserializableFragment<U>> searchMethod, CancellationToken cancellationToken)
			where U : TM
		{
			IReadOnlyList<U> tracks = null;
			Sequence<TM> trackSequence = null;

			// The block lambda returns nothing, so this binds to the Action overload and runs
			// synchronously after CheckResponse has passed.
			await ProcessResponse<T>(requestMethod, p => {

				var result = searchMethod(p);
				var filteredTracks = result?.Items?.FilterNull();

				tracks = filteredTracks;
				trackSequence = new Sequence<TM>((IReadOnlyList<TM>)filteredTracks, 
					result?.Total ?? 0);

			}, cancellationToken).ConfigureAwait(false);
			
			return new Pair<IReadOnlyList<TM>, Sequence<TM>>((IReadOnlyList<TM>)tracks, trackSequence);
		}

		/// <summary>
		/// Typed form: the response's Data is typed as T for the ProcessResponse&lt;TResponse&gt;
		/// overloads.
		/// </summary>
		protected Task<IRestResponse<T>> ExecuteRequest<T>(IRestRequest request, CancellationToken cancellationToken)
		{
			var qobuzHttpRequest = QobuzHttpRequest.Create(request);
			return restClient.Execute<T>(qobuzHttpRequest, cancellationToken);
		}

		/// <summary>
		/// The deferred request is built inside the try, so a failure while building, executing or
		/// checking it surfaces as a plain Exception wrapping the original. A cancelled token
		/// counts as such a failure.
		/// </summary>
		protected async Task<TResponse> ProcessResponse<TResponse>(Func<IRestRequest> deferredRequest,
			Func<TResponse, Task> asyncAction, CancellationToken cancellationToken)
		{
			TResponse response;
			try
			{
				var restResponse = await ExecuteRequest<TResponse>(deferredRequest(), cancellationToken);
				CheckResponse(restResponse);
				response = restResponse.Data;
			}
			catch(Exception e)
			{
				throw new Exception("An error occurred while attempting to process the REST response", e);
			}

			// The callback runs outside the try, so its own exceptions pass through unwrapped.
			if (asyncAction != null)
				await asyncAction(response);

			return response;
		}

		/// <summary>
		/// Same flow as the overload above, but with a synchronous callback; it returns Data after
		/// the callback has run.
		/// </summary>
		protected async Task<TResponse> ProcessResponse<TResponse>(Func<IRestRequest> deferredRequest,
			Action<TResponse> asyncAction, CancellationToken cancellationToken)
		{
			TResponse response;
			try 
			{
				var restResponse = await ExecuteRequest<TResponse>(deferredRequest(), cancellationToken);
				CheckResponse(restResponse);
				response = restResponse.Data;
			}
			catch(Exception e)
			{
				throw new Exception("An error occurred while attempting to process the REST response", e);
			}

			if (asyncAction != null)
				asyncAction(response);

			return response;
		}

		/// <summary>
		/// Untyped form for calls that need only the status or the raw response.
		/// </summary>
		protected async Task<IRestResponse> ProcessResponse(Func<IRestRequest> deferredRequest,
			Action<IRestResponse> asyncAction, CancellationToken cancellationToken)
		{
			IRestResponse response;
			try
			{
				response = await ExecuteRequest(deferredRequest(), cancellationToken);
			}
			catch(Exception e)
			{
				throw new Exception("An error occurred while attempting to process the REST response", e);
			}

			// Unlike in the typed overloads, CheckResponse runs outside the try, so a bad status
			// throws its own message without the wrapping Exception.
			CheckResponse(response);
			if (asyncAction != null)
				asyncAction(response);

			return response;
		}

		/// <summary>
		/// Twin of the untyped overload above with an awaited callback, keeping the same order:
		/// execute, check, then callback.
		/// </summary>
		protected async Task<IRestResponse> ProcessResponse(Func<IRestRequest> deferredRequest, Func<IRestResponse, Task> asyncAction, CancellationToken cancellationToken)
		{
			IRestResponse response;
			try
			{
				response = await ExecuteRequest(deferredRequest(), cancellationToken);
			}
			catch(Exception e)
			{
				throw new Exception("An error occurred while attempting to process the REST response", e);
			}

			CheckResponse(response);
			if (asyncAction != null)
				await asyncAction(response);

			return response;
		}

		protected void CheckResponse(IRestResponse response)
		{
			// Passes only a completed transport with status 200 or 400. A 400 is accepted here,
			// while a 401 or 500, or any non-completed status, throws with the code and the error
			// message.
			if (response.ResponseStatus != ResponseStatus.Completed ||
								(response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.BadRequest))
				throw new Exception($"Request did not complete: StatusCode {response.StatusCode}, ErrorMessage: {response.ErrorMessage}");
		}

		/// <summary>
		/// Untyped counterpart of ExecuteRequest&lt;T&gt;, with the same request conversion.
		/// </summary>
		protected Task<IRestResponse> ExecuteRequest( IRestRequest request, CancellationToken cancellationToken)
		{
			var qobuzHttpRequest = QobuzHttpRequest.Create(request);
			return restClient.Execute(qobuzHttpRequest, cancellationToken);
		}
	}
}
