/*
 * Serves windows of a remote collection as fragments, starting from the entries already loaded
 * with the collection. Read picks one of two strategies. In range mode, cached entries are used
 * first and a single range request fetches the rest. In page mode, every page the window touches
 * is fetched in parallel, with page 1 taken from the cached entries. Results and errors go to the
 * caller's callbacks after Read returns, because both readers are async void.
 */
namespace Airable.MediaEndpoint
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using Airable.V1.Objects;
  using CyreTro.MediaEndpoint.Support;
  using CyreTro.Os.App;

  /// <summary>
  /// The snapshot contains two ways of resolving the paging URLs,
  /// either purely based on page numbers, or paging based directly
  /// on start index with a known number of items to retrieve.
  /// </summary>
  /// <seealso cref="CyreTro.MediaEndpoint.Support.ISnapshot{CyreTro.Os.App.IMediaDatum}" />
  internal class PagingAirableSnapshot : ISnapshot<IMediaDatum>
  {
    public enum Mode
    {
      /// <summary>
      /// Range mode replaces the page token in the paging URL with "start-count".
      /// </summary>
      Range,
      /// <summary>
      /// PageBased mode replaces the page token with a page number; Read also falls back to this
      /// path for any other value.
      /// </summary>
      PageBased,
    }

    /// <summary>
    /// The two token forms that the caller passes as pageParam and that are replaced inside
    /// BasePagingUrl.
    /// </summary>
    public const string kPageParamV1 = ":value:";

    public const string kPageParamV2 = "%value%";
    private readonly Mode pagingMode;
    private readonly string pageParam;
    private readonly ITagManager tagManager;
    private readonly IAirableClient client;
    private readonly IAirableObjectCollection collection;
    private readonly IAirableMediaDatumFactory itemFactory;

    public PagingAirableSnapshot(IAirableClient client,
      ITagManager tagManager,
      string pageParam,
      IAirableObjectCollection collection,
      IAirableMediaDatumFactory itemFactory,
      Mode pagingMode = Mode.Range)
    {
      this.client = client;
      this.tagManager = tagManager;
      this.pageParam = pageParam;
      this.pagingMode = pagingMode;

      this.collection = collection;
      this.itemFactory = itemFactory;

      // Total is fixed when the snapshot is built and does not change after later reads.
      this.Total = collection.TotalNumberOfItems;
    }

    public uint Total { get; }

    /// <summary>
    /// An empty ETag, so no version value is exposed for this snapshot.
    /// </summary>
    public string ETag => string.Empty;

    public void Read(uint index, uint count, CancellationToken cancellationToken,
      Action<IFragment<IMediaDatum>> callback, Action<Exception> errorCallback, Action modifiedCallback)
    {
      switch (this.pagingMode)
      {
        case Mode.Range:
          this.ReadRangeBased(index, count, cancellationToken, callback, errorCallback, modifiedCallback);
          break;

        case Mode.PageBased:
        default:
          this.ReadFromPages(index, count, cancellationToken, callback, errorCallback, modifiedCallback);
          break;
      }
    }

    private async void ReadRangeBased(uint index, uint count,
      CancellationToken cancellationToken,
      Action<IFragment<IMediaDatum>> callback,
      Action<Exception> errorCallback,
      Action modifiedCallback)
    {
      var startingIndex = index;
      var reqCount = count;

      var resultingItems = new List<IMediaDatum>((int)reqCount);

      // Caps the request at the capacity of all available pages, e.g. 3 pages of 10 items caps
      // reqCount at 30.
      var maxAvailableFromPages = (uint)this.collection.AvailablePageNumbers.Count * this.collection.AirablePageSize;
      reqCount = Math.Min(reqCount, maxAvailableFromPages);

      resultingItems.AddRange(
        this.collection.Entries
          .Skip((int)startingIndex)
          .Take((int)count)
          .Select((x, i) =>
          {
            var computedIndex = i + (int)startingIndex;

            return this.itemFactory.CreateContainer(x, computedIndex);
          }));

      // Example: with 10 cached entries and index 5, count 10, five cached items are used, so the
      // remote request starts at 10 and asks for 5 items.
      var actualStartIndex = startingIndex + (uint)resultingItems.Count;
      var actualRequestCount = reqCount - (uint)resultingItems.Count;

      var usedNumberOfCachedItems = resultingItems.Count;
      var usedCachedItems = usedNumberOfCachedItems > 0;
      var hasRequestToMake = actualRequestCount != 0;

      // When cached items cover part of the window, the caller gets them at once, with null slots
      // for the rest. A second callback later replaces that fragment with the full result.
      if (usedCachedItems)
      {
        if (hasRequestToMake)
        {
          resultingItems.AddRange(Enumerable.Repeat<IMediaDatum>(null, (int)actualRequestCount));
        }

        callback(new Fragment<IMediaDatum>(index, resultingItems));
      }

      if (!hasRequestToMake)
      {
        return;
      }

      // The range segment is "start-count", e.g. "10-5" for the example above.
      var requestUrl =
        this.collection.BasePagingUrl.Replace(this.pageParam,
          $"{actualStartIndex}-{actualRequestCount}");

      try
      {
        var resp = await this.client.GetObject(requestUrl, cancellationToken);

        var nextCollection = GetResponseItems(resp);
        if (nextCollection == null)
        {
          errorCallback(new Exception("Failed to page into: " + requestUrl));

          return;
        }

        // The final fragment is the cached items followed by the fetched ones, with indexes
        // continuing from actualStartIndex.
        var endContents = new List<IMediaDatum>((int)count);

        if (usedCachedItems)
        {
          endContents.AddRange(resultingItems.Take(usedNumberOfCachedItems));
        }

        endContents.AddRange(nextCollection
          .Select((x, i) =>
          {
            var computedIndex = i + (int)actualStartIndex;

            return this.itemFactory.CreateContainer(x, computedIndex);
          }));

        // A short response is padded to count with one shared placeholder titled "Unknown", typed
        // like the last real item.
        if (endContents.Count < count)
        {
          var type = endContents.Last().Type;
          var placeholder = new MediaDatum(string.Empty, type.ToArray());
          placeholder.Add(tagManager.Container.Title, "Unknown");

          while (endContents.Count < count)
          {
            endContents.Add(placeholder);
          }
        }

        callback(new Fragment<IMediaDatum>(index, endContents));
      }
      catch (TaskCanceledException)
      {
      }
      catch (Exception ex)
      {
        // Any other failure is reported through errorCallback as its innermost exception.
        errorCallback(ex.GetBaseException());
      }
    }

    private async void ReadFromPages(uint index, uint count,
      CancellationToken cancellationToken,
      Action<IFragment<IMediaDatum>> callback,
      Action<Exception> errorCallback,
      Action modifiedCallback)
    {
      var collectionsToGet = new HashSet<uint>();
      // Aligns to the start of index's page. Example: page size 10, index 25, count 10 gives
      // paginationIndex 20 and endIndex 35, so pages 3 and 4 are listed.
      var paginationIndex = index - index % this.collection.AirablePageSize;
      var endIndex = index + count;

      while (paginationIndex < endIndex)
      {
        // Steps one page size at a time from the start of index's page, so every page the range
        // touches is listed once.
        collectionsToGet.Add(paginationIndex / this.collection.AirablePageSize + 1);
        paginationIndex += this.collection.AirablePageSize;
      }

      // Drops page numbers the collection does not offer, so nothing past the last page is
      // requested.
      collectionsToGet.IntersectWith(this.collection.AvailablePageNumbers);

      var taskIndex = 0;
      var fetchTasks = new Task<IReadOnlyList<IAirableObject>>[collectionsToGet.Count];

      foreach (var pageNumber in collectionsToGet)
      {
        fetchTasks[taskIndex++] =
          this.GetFetchTaskFor(pageNumber, cancellationToken);
      }

      try
      {
        // Waits for all pages. Any fault or cancellation, including cancellation, lands in the
        // catch below and reaches errorCallback.
        await Task.WhenAll(fetchTasks);

        var allContents = new List<IAirableObject>();

        // Results are concatenated in HashSet enumeration order, then offset into the first page
        // and trimmed to count.
        for (var i = 0; i < fetchTasks.Length; ++i)
        {
          allContents.AddRange(fetchTasks[i].Result);
        }

        // Skips the offset into the first page, e.g. 5 for index 25 with page size 10, then takes
        // count items and numbers them from index.
        callback(new Fragment<IMediaDatum>(index,
          allContents.Skip((int) (index % this.collection.AirablePageSize)).Take((int) count).Select((x, i) =>
          {
            var computedIndex = i + (int) index;

            return this.itemFactory.CreateContainer(x, computedIndex);
          })));
      }
      catch (Exception ex)
      {
        errorCallback(ex.GetBaseException());
      }
    }

    private Task<IReadOnlyList<IAirableObject>> GetFetchTaskFor(uint pageNumber, CancellationToken cancellationToken)
    {
      // Page 1 is answered from the cached entries, with no network call.
      if (pageNumber == 1)
      {
        // We always get first page as part of opening, and spammy if refetched here

        return Task.FromResult(this.collection.Entries);
      }

      var pageUrl = this.collection.BasePagingUrl.Replace(this.pageParam, pageNumber.ToString());

      // The continuation turns a faulted fetch into its innermost exception and an unbrowsable
      // response into a paging error. NotOnCanceled cancels the continuation itself when the fetch
      // was canceled.
      return this.client.GetObject(pageUrl, cancellationToken)
        .ContinueWith(t =>
          {
            if (t.IsFaulted)
            {
              throw t.Exception.GetBaseException();
            }

            var responseCollection = GetResponseItems(t.Result);

            if (responseCollection == null)
            {
              throw new Exception("Failed to page into: " + pageUrl);
            }

            return responseCollection;
          },
          cancellationToken,
          TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
          TaskScheduler.Default);
    }

    /// <summary>
    /// Reads entries from either browsable object version; other response types, or a missing
    /// BrowseContent, give null, and callers treat that as a paging failure.
    /// </summary>
    private static IReadOnlyList<IAirableObject> GetResponseItems(IAirableObject response)
    {
      switch (response)
      {
        case IBrowsableAirableObject _:
          return (response as IBrowsableAirableObject)?.BrowseContent?.Entries;

        case Airable.V2.Objects.IBrowsableAirableObject _:
          return (response as Airable.V2.Objects.IBrowsableAirableObject)?.BrowseContent?.Entries;

        default:
          return null;
      }
    }
  }
}
