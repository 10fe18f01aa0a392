/*
 * Adapter base for a list holding at most one item, a header whose layout the subclass supplies.
 * ItemCount is 1 or 0 depending on ShowHeader, and ShowHeader notifies the list only when its
 * value actually changes. Each new view is inflated from HeaderLayoutId and passed to
 * ConfigureView once. Every bind, including one caused by TriggerHeaderUpdate, hands the view to
 * the update callback.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace bravarex.ViewUtil
{
	abstract class RecyclerViewHeaderAdatper : RecyclerView.Adapter
	{
		readonly LayoutInflater inflater;
		readonly Action<View> headerUpdateCallback;
		bool showHeader;

		public RecyclerViewHeaderAdatper(LayoutInflater inflater, Action<View> headerUpdateCallback)
		{
			this.inflater = inflater;
			this.headerUpdateCallback = headerUpdateCallback;

			showHeader = true;
		}

		#region Adapter

		public bool ShowHeader
		{
			get { return showHeader; }

			set
			{
				bool hasChanged = (showHeader != value); 
				showHeader = value;

				if(hasChanged)
				{
					NotifyDataSetChanged();
				}
			}
		}

		protected abstract int HeaderLayoutId { get; }

		protected virtual void ConfigureView(View view)
		{
		}

		public sealed override int ItemCount
		{
			get
			{
				return showHeader ? 1 : 0;
			}
		}

		public sealed override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View v = inflater.Inflate(HeaderLayoutId, parent, false);
			ConfigureView(v);

			return new PeldevioRecyclerViewViewHolder(v);
		}

		public sealed override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
            var view = holder?.ItemView;
            // A null holder or a null callback is skipped.
            if (view != null)
            {
                headerUpdateCallback?.Invoke(view);
            }
		}

		#endregion

		public void TriggerHeaderUpdate()
		{
			NotifyItemChanged(0);
		}
	}
}
