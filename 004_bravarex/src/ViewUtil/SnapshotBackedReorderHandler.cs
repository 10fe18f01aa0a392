/*
 * Reorder handler that applies each drag step to the adapter immediately but reports only the
 * overall move once the drag ends. The adapter's collection watching is paused from OnStarted
 * until OnStopped. Dragging from 2 to 3 and then to 4 reports (2, 4). A drag that returns to its
 * start, or never moves, reports nothing.
 */
namespace bravarex.ViewUtil
{
	class SnapshotBackedReorderHandler<TItem> : PeldevioReorderHandler
	{
		const int kNoPosition = -1;

		readonly PeldevioRecyclerViewAdapter<TItem> adapter;
		readonly ReorderCallback reorderCallback;

		int itemEndPosition = kNoPosition;
		int itemStartPosition = kNoPosition;

		public SnapshotBackedReorderHandler(ReorderCallback reorderCallback, PeldevioRecyclerViewAdapter<TItem> adapter)
			: base(null)
		{
			this.adapter = adapter;
			this.reorderCallback = reorderCallback;
		}

		public override bool OnItemMoved(int oldPosition, int newPosition)
		{
			itemEndPosition = newPosition;
			adapter.MoveItem(oldPosition, newPosition);

			return true;
		}

		public override void OnStarted(int itemPosition)
		{
			itemEndPosition = kNoPosition;
			itemStartPosition = itemPosition;

			adapter.StopWatchingCollection();
		}

		public override void OnStopped()
		{
			adapter.StartWatchingCollection();

			bool hasMoved = (itemEndPosition != kNoPosition);
			bool hasPositionChanged = itemStartPosition != itemEndPosition;
			if (hasMoved && hasPositionChanged)
			{
				reorderCallback.Invoke(itemStartPosition, itemEndPosition);
			}
		}

	}

}
