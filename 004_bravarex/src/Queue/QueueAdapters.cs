using System;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Queue;
using bravarex.Core.Queue.ViewModels;
using bravarex.Core.ValueConverters.MediaMetadata;
using bravarex.Extensions;
using bravarex.ViewUtil;
using CyreTro.Os.App;

namespace bravarex.Queue;

// The queue's rows: title, subtitle and artwork of each item (the album placeholder without one), and in edit mode
// whether it is selected. A click plays the item, or in edit mode selects or deselects it; the menu button opens the
// item's actions.
internal class QueueContentAdapter : PeldevioRecyclerViewAdapter<IQueueItem>
{
    private bool editMode;

    public IQueueViewModel? ParentViewModel { get; set; }

    public MvvmCross.Commands.IMvxCommand<IMediaPreset>? OnItemActionsPressCommand { get; set; }

    public bool EditMode
    {
        get => editMode;
        set
        {
            editMode = value;
            NotifyDataSetChanged();
        }
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var view = LayoutInflater.Inflate(Resource.Layout.cell_track, parent, false)!;
        view.SetOnClickListener(this);
        view.FindViewById(Resource.Id.ImageViewMenu)!.SetOnClickListener(this);
        return new PeldevioRecyclerViewViewHolder(view);
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        var item = GetItemAt(position);
        var view = holder.ItemView;
        view.FindViewById<TextView>(Resource.Id.DatumItemTitle)!.Text = MediaMetadataTitleValueConverter.Convert(item);
        view.FindViewById<TextView>(Resource.Id.DatumItemSubtitle)!.Text = MediaMetadataSubtitleValueConverter.Convert(item, item is IQueueItemHeader);
        view.FindViewById<ImageView>(Resource.Id.DatumItemArtwork)!.SetNewImagePath(MediaMetadataArtworkValueConverter.Convert(item, EDesiredArtworkQuality.Default, true),
            false, Resource.Drawable.ui_icon_defaultalbum_24dp, Resource.Drawable.ui_icon_defaultalbum_24dp);
        view.Activated = editMode && (ParentViewModel?.IsItemSelected(item) ?? false);
    }

    protected override void OnItemClick(int position, View view, IQueueItem item)
    {
        if (view.Id == Resource.Id.ImageViewMenu)
        {
            OnItemActionsPressCommand?.ExecuteIfAble<IMediaPreset>(item);
            return;
        }

        if (!editMode)
        {
            base.OnItemClick(position, view, item);
            return;
        }

        if (ParentViewModel?.IsItemSelected(item) ?? false)
        {
            ParentViewModel?.CommandDeselectQueueItem.Execute(item);
        }
        else
        {
            ParentViewModel?.CommandSelectQueueItem.Execute(item);
        }

        // A header's selection takes its tracks with it, so every row is rebound to show the selection.
        NotifyItemRangeChanged(0, ItemCount);
    }
}

// The single header row above the queue, filled by the view's callback.
internal class QueueDetailsHeaderAdapter : RecyclerView.Adapter
{
    private readonly LayoutInflater inflater;
    private readonly Action<View> updateHeader;

    public QueueDetailsHeaderAdapter(LayoutInflater inflater, Action<View> updateHeader)
    {
        this.inflater = inflater;
        this.updateHeader = updateHeader;
    }

    public override int ItemCount => 1;

    public void TriggerHeaderUpdate() => NotifyItemChanged(0);

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var header = new LinearLayout(inflater.Context);
        header.AddView(new TextView(inflater.Context) { Id = Resource.Id.text });
        return new PeldevioRecyclerViewViewHolder(header);
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        updateHeader(holder.ItemView);
    }
}

// Moves the rows while dragging and asks the view's delegate for one reorder, from the first to the last
// position, when the drag stops.
internal class QueueReorderHandler : SnapshotBackedReorderHandler<IQueueItem>
{
    public QueueReorderHandler(ReorderCallback reorderCallback, QueueContentAdapter adapter) : base(reorderCallback, adapter)
    {
    }
}
