using Core.Common.Support;
using bravarex.Core.Support;
using CyreTro.Os.App;

namespace bravarex.Core.Pins;

internal class PinCollection : ObservableItemCollection<IPin>, IDisposable
{
  private const string kExceptionMessage =
    "Collection can't be updated directly. It's designed to operate via a store subscription on Pins. Please use the method: UpdateCollection";

  private readonly CyreTro.Os.App.ITagManager tagManager;
  private readonly Func<bool> includeEmptyPinsFunc;
  private readonly Action<Action> mainThreadDispatcher;
  private readonly ILocalisedTextProvider textProvider;
  private readonly IEqualityComparer<IPin> pinsComparer;
  private readonly object updateLock = new object();
  private bool disposed;
  private IReadOnlyList<IPin> currentPins;

  public PinCollection(
    IEqualityComparer<IPin> pinsComparer,
    ILocalisedTextProvider textProvider,
    Action<Action> mainThreadDispatcher,
    Func<bool> includeEmptyPinsFunc)
  {
    this.pinsComparer = pinsComparer;
    this.textProvider = textProvider;
    this.mainThreadDispatcher = mainThreadDispatcher;
    this.includeEmptyPinsFunc = includeEmptyPinsFunc;

    disposed = false;
    currentPins = new List<IPin>(0);
    tagManager = new TagManager();
  }

  public void SetShouldIncludeEmptyPins(bool newValue)
  {
    Action<ObservableItemCollection<IPin>> updateFunc = newValue
      ? OnSetShouldIncludeEmptyPins
      : OnSetShouldExcludeEmptyPins;
    base.PerformUpdates(updateFunc, true);
  }

  public Task<bool> UpdateCollection(string roomId, IEnumerable<IMediaPreset> pinsFromStore)
  {
    // States come from more than one thread (a room's pins and the rooms added): each update is
    // worked out from the one before it and handed to the main thread in the same order, so no
    // two compare with the same old list and add its pins twice.
    lock (updateLock)
    {
      var oldPins = currentPins;
      var newPins = WrapPins(roomId, pinsFromStore);
      // The new list is stored at once, before the main-thread update runs, so a later empty-pin
      // toggle rebuilds from the newest presets.
      currentPins = newPins;

      var shouldIncludeEmptyPins = includeEmptyPinsFunc.Invoke();
      // Both lists are filtered by the same setting so the detected positions match what is
      // currently shown.
      var oldPinsToCompare = !shouldIncludeEmptyPins
        ? oldPins.Where(p => p.IsAssigned).ToList()
        : oldPins;
      var newPinsToCompare = !shouldIncludeEmptyPins
        ? newPins.Where(p => p.IsAssigned).ToList()
        : newPins;
      var cts = new TaskCompletionSource<bool>();
      mainThreadDispatcher.Invoke(() =>
      {
        // This runs on the main thread after any earlier Dispose; the caller's task ends as
        // cancelled instead of touching the collection.
        if (disposed)
        {
          cts.TrySetCanceled();
          return;
        }

        PerformCollectionUpdates(cts, oldPinsToCompare, newPinsToCompare);
      });
      return cts.Task;
    }
  }

  private IReadOnlyList<IPin> WrapPins(string roomId, IEnumerable<IMediaPreset> pins)
  {
    var list = new List<IPin>();
    // The index counts every preset from zero, empty ones too, so it keeps its value when empty
    // pins are hidden.
    var thumbnailIndex = uint.MinValue;

    foreach (var pin in pins)
    {
      var item = new Pin(roomId, thumbnailIndex, pin, pinsComparer, textProvider, tagManager);
      list.Add(item);

      thumbnailIndex += 1;
    }

    return list;
  }

  private void PerformCollectionUpdates(
    TaskCompletionSource<bool> completionSource,
    IEnumerable<IPin> oldPins,
    IEnumerable<IPin> newPins)
  {
    try
    {
      var didChange = false;
      var changes = new CollectionChangeDetector<IPin>(oldPins, newPins, pinsComparer);
      // Replacements run first, while positions still match the old list; insertions and moves
      // then use target positions after removals.
      didChange |= HandleReplacements(changes.Replacements);
      didChange |= HandleSubtractions(changes.Subtractions);
      didChange |= HandleInsertions(changes.Insertions);
      didChange |= HandleReorders(changes.Reordering);
      // The result is false only when no step changed anything.
      completionSource.TrySetResult(didChange);
    }
    catch (Exception ex)
    {
      // A failure is passed to the awaiting caller instead of escaping on the main thread.
      completionSource.TrySetException(ex);
    }
  }

  private bool HandleSubtractions(IEnumerable<CollectionChangeDetector<IPin>.Modification> subtractions)
  {
    var didChange = false;
    // Ranges are removed from the last back to the first, so each removal leaves the start index
    // of the ranges still to be removed unchanged, assuming they are listed in ascending order.
    foreach (var modification in subtractions.Reverse())
    {
      RemoveRange(modification.At.Start, (int)modification.At.Length);
      didChange = true;
    }

    return didChange;
  }

  private bool HandleInsertions(IEnumerable<CollectionChangeDetector<IPin>.Modification> insertions)
  {
    var didChange = false;
    foreach (var modification in insertions)
    {
      var to = modification.To;
      InsertRange(to.Value.Start, modification.Modified);
      didChange = true;
    }

    return didChange;
  }

  private bool HandleReorders(IEnumerable<CollectionChangeDetector<IPin>.Modification> reorderings)
  {
    var didChange = false;
    foreach (var reordering in reorderings)
    {
      var offset = 0;
      foreach (var newOne in reordering.Modified)
      {
        // Each pin's position is looked up again because each move shifts the others.
        var indexOf = this.IndexOf(newOne, pinsComparer);
        var newIndex = reordering.To.Value.Start + offset;
        Do.Assert(indexOf >= 0, "fromIndex LESS THAN 0");
        Do.Assert(newIndex >= 0, "toIndex LESS THAN 0");

        Move(indexOf, newIndex);
        offset += 1;
        didChange = true;
      }
    }

    return didChange;
  }

  private bool HandleReplacements(IEnumerable<CollectionChangeDetector<IPin>.Modification> replacements)
  {
    var didChange = false;
    foreach (var replacement in replacements)
    {
      ReplaceRange(replacement.At.Start, replacement.Modified);
      didChange = true;
    }

    return didChange;
  }

  /// <summary>
  /// Toggling rebuilds the whole list instead of diffing it.
  /// </summary>
  private void OnSetShouldIncludeEmptyPins(ObservableItemCollection<IPin> collection)
  {
    Clear();
    AddRange(currentPins);
  }

  private void OnSetShouldExcludeEmptyPins(ObservableItemCollection<IPin> collection)
  {
    Clear();
    var notEmptyPins = currentPins.Where(p => p.IsAssigned).ToList();
    AddRange(notEmptyPins);
  }


  /// <summary>Releases all resource used by this object.</summary>
  /// <remarks>
  ///   <para>Call <see cref="Dispose" /> when you are finished using this object.</para>
  ///   <para>
  ///     <see cref="Dispose" /> will dispose any managed resources. If you derive from this class and have used inheritance
  ///     to create any
  ///     disposable member variables you should dispose them also by overriding <see cref="Dispose(bool)" /> method.
  ///           Remember to call the base class implementation of <see cref="Dispose(bool)" /> from your derived class.
  ///   </para>
  /// </remarks>
  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Releases the unmanaged resources and optionally disposes of the managed resources.
  /// </summary>
  /// <param name="disposing">
  /// <c>true</c> to release both managed and unmanaged resources;
  /// <c>false</c> to release only unmanaged resources.
  /// </param>
  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
    {
      // Updates that are queued but not yet run check this flag.
      disposed = true; // we're disposed now
    }
  }
}
