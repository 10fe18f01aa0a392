/*
 * Swipe handler for lists that must not swipe. It reports the shared no-swipe direction value (0)
 * for every position, throws NotSupportedException if a swipe is still reported, and draws
 * nothing.
 */
using System;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace bravarex.ViewUtil
{
	class NoSwipeHandler : IRecyclerViewSwipeHandler
	{

		#region IRecyclerViewSwipeHandler implementation

		public int GetSwipeDirectionsFor(int position)
		{
			return PeldevioSwipeToDeleteHandler.kNoSwipeDirection;
		}

		public void OnItemSwiped(int position)
		{
			throw new NotSupportedException("Swipe not supported.");
		}

		public void DrawCustomView(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
		{
		}

		public void OnStarted(int itemPosition)
		{
		}

		public void OnStopped()
		{
		}

		#endregion
	}
}
