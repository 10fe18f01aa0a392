/*
 * Adds a header row showing the artist layout and sends taps on its five category buttons to a
 * callback supplied by the owner.
 */
using System;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Binding.BindingContext;

namespace bravarex.Browse;

internal class ArtistViewHeaderAdapter : ViewUtil.RecyclerViewHeaderAdatper, View.IOnClickListener
{
    private readonly Action<View>? headerButtonPressedCallback;

    public ArtistViewHeaderAdapter(LayoutInflater inflater, Action<View>? headerUpdateCallback, Action<View>? headerButtonPressedCallback) : base(inflater, headerUpdateCallback)
    {
        this.headerButtonPressedCallback = headerButtonPressedCallback;
    }

    protected override int HeaderLayoutId => Resource.Layout.artist_view;

    protected override void ConfigureView(View view)
    {
        base.ConfigureView(view);
        // Every category button shares this adapter as its click listener, so the callback
        // receives the pressed view itself and must tell the buttons apart by it; with no
        // callback, taps are ignored.
        view.FindViewById(Resource.Id.songButton)!.SetOnClickListener(this);
        view.FindViewById(Resource.Id.albumButton)!.SetOnClickListener(this);
        view.FindViewById(Resource.Id.playlistButton)!.SetOnClickListener(this);
        view.FindViewById(Resource.Id.radioButton)!.SetOnClickListener(this);
        view.FindViewById(Resource.Id.podcastButton)!.SetOnClickListener(this);

    }

    public void OnClick(View v)
    {
        this.headerButtonPressedCallback?.Invoke(v);
    }
}
