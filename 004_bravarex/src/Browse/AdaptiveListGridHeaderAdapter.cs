/*
 * Supplies the header row for the adaptive list/grid screen. The base class inflates
 * ListFragment_Header, and taps on the sort, grid-toggle and show-app-bar buttons all go to one
 * click listener that the owner passes in.
 */
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Browse.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using MvvmCross.Converters;
using CyreTro.Os.App;
using System;

namespace bravarex.Browse
{
    internal class AdaptiveListGridHeaderAdapter : RecyclerViewHeaderAdatper
    {
        private readonly View.IOnClickListener host;

        public AdaptiveListGridHeaderAdapter(LayoutInflater inflater, Action<View> updateHeader, View.IOnClickListener host) : base(inflater, updateHeader)
        {
            this.host = host;
        }

        protected override void ConfigureView(View view)
        {
            base.ConfigureView(view);

            // The lookups use null-conditional calls, so a header layout that lacks one of these
            // buttons is skipped instead of failing.
            view.FindViewById<Button>(Resource.Id.sortButton)?.SetOnClickListener(host);
            view.FindViewById<ImageButton>(Resource.Id.grid_toggle_button)?.SetOnClickListener(host);
            view.FindViewById<ImageButton>(Resource.Id.show_app_bar_button)?.SetOnClickListener(host);
        }

        protected override int HeaderLayoutId => Resource.Layout.ListFragment_Header;
    }
}
