/*
 * Grid layout manager whose first item can span the whole row as a header, while every other item
 * takes one column. It installs its own span lookup and keeps that lookup's column count in step
 * with SpanCount. ShowHeader toggles whether position 0 spans the row. With 3 columns and the
 * header shown, position 0 spans 3 and every other position spans 1.
 */
using AndroidX.RecyclerView.Widget;

namespace bravarex.ViewUtil
{
	class GridWithHeaderLayoutManager : GridLayoutManager
	{
		private readonly CustomSpanSizeLookup spanSizeLookup;

		public GridWithHeaderLayoutManager(Android.Content.Context context, int spanCount)
			: base(context, spanCount)
		{
			spanSizeLookup = new CustomSpanSizeLookup();
			spanSizeLookup.ColumnCount = spanCount;
			SetSpanSizeLookup(spanSizeLookup);
		}

		private class CustomSpanSizeLookup : GridLayoutManager.SpanSizeLookup
		{
			public int ColumnCount { get; set; }
			public bool HeaderVisible { get; set; }

			public override int GetSpanSize(int position)
			{
				if (HeaderVisible)
				{
					return position == 0 ? ColumnCount : 1;
				}
				else
				{
					return 1;
				}
			}
		}

		public override int SpanCount
		{
			get
			{
				return base.SpanCount;
			}
			set
			{
				base.SpanCount = value;

				// Guards against the setter running before the constructor body has created the
				// lookup.
				if(spanSizeLookup!= null)
				{
					spanSizeLookup.ColumnCount = value;
				}
			}
		}

		public bool ShowHeader
		{
			get
			{
				return spanSizeLookup.HeaderVisible;
			}
			set
			{
				spanSizeLookup.HeaderVisible = value;
			}
		}

	}

}
