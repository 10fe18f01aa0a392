/*
 * Wraps a watchable snapshot so its whole contents can be read at once as media datums or as media
 * presets. Subclasses choose which of the two reads is allowed by overriding the capability flags,
 * which are false here. Each read checks its flag, casts the wrapped snapshot to the matching
 * element type and reads all Total items in chunks; a read whose flag is false throws
 * NotSupportedException. The nested array-backed snapshot lets an in-memory sequence be used as a
 * watchable snapshot, passing each requested range to a callback.
 */
using bravarex.Core.Support;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace bravarex.Core.Common.ViewModels.Actions.Model;

internal abstract class ActionsSnapshot<T> : IActionsSnapshot
{
  private readonly IWatchableSnapshot<T> snapshot;

  public ActionsSnapshot(IWatchableSnapshot<T> existingSnapshot)
  {
    snapshot = existingSnapshot;
  }

  public uint Total
  {
    get { return snapshot.Total; }
  }

  public virtual bool CanReadAsDatums
  {
    get { return false; }
  }

  public virtual bool CanReadAsPresets
  {
    get { return false; }
  }

  public Task<IEnumerable<IMediaDatum>> ReadAsDatums(IWatchableThread thread, CancellationToken cancellationToken)
  {
    if (CanReadAsDatums)
    {
      // The cast gives null unless T is the datum type, so a subclass that enables this flag for
      // another T trips the assertion.
      var datumSnapshot = snapshot as IWatchableSnapshot<IMediaDatum>;
      Do.Assert(datumSnapshot != null, "Given a snapshot that's not of the correct type: IWatchableSnapshot<IMediaDatum>");
      return datumSnapshot.ReadChunked(thread, Total, cancellationToken);
    }

    throw new System.NotSupportedException("The given snapshot instance doesn't support reading as datums");
  }

  public Task<IEnumerable<IMediaPreset>> ReadAsPresets(IWatchableThread thread, CancellationToken cancellationToken)
  {
    if (CanReadAsPresets)
    {
      var presetSnapshot = snapshot as IWatchableSnapshot<IMediaPreset>;
      Do.Assert(presetSnapshot != null, "Given a snapshot that's not of the correct type: IWatchableSnapshot<IMediaPreset>");
      return presetSnapshot.ReadChunked(thread, Total, cancellationToken);
    }

    throw new System.NotSupportedException("The given snapshot instance doesn't support reading as presets");
  }

  protected internal class EnumerableWatchableSnapshot<TSnapshot> : IWatchableSnapshot<TSnapshot>
  {
    private readonly TSnapshot[] items;

    public EnumerableWatchableSnapshot(IEnumerable<TSnapshot> items)
    {
      // The sequence is copied once, so Total and every later Read see the same fixed set of
      // items.
      this.items = items.ToArray();
    }

    public uint Total
    {
      get { return (uint)items.Length; }
    }

    public IEnumerable<uint> Alpha
    {
      get { return null; }
    }

    public void Read(uint index, uint count, CancellationToken cancellationToken, Action<IWatchableFragment<TSnapshot>> callback)
    {
      // This check runs first, so an empty snapshot rejects every read, even one with a count of
      // zero.
      if (index >= Total)
        throw new System.InvalidOperationException("Starting index is too large.");

      // Example: with Total 5, index 3 and count 3, the sum 6 exceeds 5 and the read is refused.
      if (index + count > Total)
        throw new System.InvalidOperationException("Starting index + count is greater than the items in the snapshot");

      var fragmentItems = new List<TSnapshot>();
      for (uint i = 0; i < count; i++)
      {
        var offset = (int)(i + index);
        fragmentItems.Add(items[offset]);
      }

      // The callback is invoked synchronously, once per Read, with the fragment's starting index.
      callback(new WatchableFragment<TSnapshot>(index, fragmentItems));
    }
  }
}
