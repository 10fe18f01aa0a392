/*
 * Flattens an information view model into one RecyclerView list of section headers, each followed
 * by its detail values, and routes taps on linkable or searchable values back to the view model's
 * commands. Setting ViewModel to a different instance, or calling ReloadCollection, rebuilds the
 * flat list of (kind, object) tuples and notifies the RecyclerView. The item count, view types,
 * binding and click handling all index into that same list. Inflation and click lookup use the
 * RecyclerView captured on attach, so the adapter must be attached before views are created or
 * clicked.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using bravarex.Extensions;
using bravarex.ViewUtil;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.ViewModels.Information;
using bravarex.Core.ValueConverters;
using StreamingService;

namespace bravarex.Common
{
    internal class InformationAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        #region Types

        /// <summary>
        /// Kind of entry in the flat list: a header carries a section object and a value carries a
        /// detail object.
        /// </summary>
        private enum EItemType
        {
            Header = 0,
            Value,
        }

        #endregion

        #region Fields

        /// <summary>
        /// View type codes returned by GetItemViewType. Link and search values share one layout but
        /// differ in the image OnBindViewHolder puts in it.
        /// </summary>
        private const int kItemTypeHeader = 0;
        private const int kItemTypeValue = 1;
        private const int kItemTypeLinkToValue = 2;
        private const int kItemTypeSearchValue = 3;

        private IInformationViewModel? viewModel;
        /// <summary>
        /// Flat list rebuilt by ReloadCollection; it stays null until the first reload, and
        /// ItemCount reports 0 while it is null.
        /// </summary>
        private IReadOnlyList<Tuple<EItemType, Object>>? internalCollection = null;
        #endregion

        #region Properties

        /// <summary>
        /// Set on attach and cleared on detach. It supplies the inflation context and maps a
        /// clicked view back to its adapter position.
        /// </summary>
        private RecyclerView? ParentRecyclerView { get; set; }

        public IInformationViewModel? ViewModel
        {
            get
            {
                return viewModel;
            }

            set
            {
                // Assigning the same instance again does not reload, so callers that need a
                // refresh must call ReloadCollection themselves.
                OnViewModelSet(value);
            }
        }

        public override int ItemCount
        {
            get
            {
                return internalCollection?.Count ?? 0;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Headers map to the header type. For values, CanLink is checked before CanSearch, so a
        /// value that can do both is treated as a link.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            Tuple<EItemType, object>? info = internalCollection![position];

            if (info.Item1 == EItemType.Header)
            {
                return kItemTypeHeader;
            }
            else if ((info.Item2 as IInformationValue)!.CanLink)
            {
                return kItemTypeLinkToValue;
            }
            else if ((info.Item2 as IInformationValue)!.CanSearch)
            {
                return kItemTypeSearchValue;
            }
            else
            {
                return kItemTypeValue;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int resourceId = 0;

            switch (viewType)
            {
                case kItemTypeHeader:
                    resourceId = Resource.Layout.InformationHeaderItem;
                    break;

                case kItemTypeValue:
                    resourceId = Resource.Layout.InformationValueItem;
                    break;

                case kItemTypeLinkToValue:
                    resourceId = Resource.Layout.InformationValueWithLinkItem;
                    break;

                case kItemTypeSearchValue:
                    resourceId = Resource.Layout.InformationValueWithLinkItem;
                    break;

                // Any view type other than the four codes above throws.
                default: throw new Exception();
            }

            View? view = LayoutInflater.FromContext(ParentRecyclerView!.Context)!
                                       .Inflate(resourceId, parent, false);

            // Only link and search rows are clickable. The adapter itself is the listener, and
            // OnClick resolves the row from the view's adapter position.
            if (viewType == kItemTypeLinkToValue || viewType == kItemTypeSearchValue)
            {
                view.SetOnClickListener(this);
            }

            return new PeldevioRecyclerViewViewHolder(view);
        }

        /// <summary>
        /// Puts the section title or the value text into the shared text view. Linkable values also
        /// show the logo for the view model's media endpoint, and searchable values show a tinted
        /// search icon.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            Tuple<EItemType, Object>? info = internalCollection![position];

            View? holderView = holder.ItemView;
            TextView? textView = holderView?.FindViewById<TextView>(Resource.Id.InformationItemText);

            // Rows whose layout lacks the text view are left unbound.
            if (holderView is null || textView is null)
            {
                return;
            }

            switch (info.Item1)
            {
                case EItemType.Header:
                    {
                        IInformationSection? section = (info.Item2 as IInformationSection)!;
                        textView!.Text = section.Title;
                    }
                    break;

                case EItemType.Value:
                    {
                        IInformationValue? value = (info.Item2 as IInformationValue)!;
                        textView!.Text = value.Value;

                        if (value.CanLink)
                        {
                            // The logo path depends only on the view model's MediaEndpointId, so
                            // every linkable row shows the same image. A failed load falls back to
                            // the notfound drawable.
                            string servicePath = MusicSourceImageValueConverter.Convert(
                                StreamingServiceHelpers.GetHintLogoForServiceId(ViewModel!.MediaEndpointId),
                                true);

                            ImageView? imageView = holderView!.FindViewById<ImageView>(Resource.Id.InformationItemImage);

                            if (imageView is null)
                            {
                                return;
                            }

                            imageView.SetNewImagePath(servicePath, false,
                                Resource.Drawable.notfound, Resource.Drawable.notfound);
                        }
                        else if (value.CanSearch)
                        {
                            ImageView? imageView = holderView!.FindViewById<ImageView>(Resource.Id.InformationItemImage);
                            imageView.SetImageResource(Resource.Drawable.search);
                            ImageViewCompat.SetImageTintList(imageView, ContextCompat.GetColorStateList(imageView.Context, Resource.Color.fixed_button_tint));
                        }
                    }
                    break;
            }
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            ParentRecyclerView = recyclerView;
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            ParentRecyclerView = null;
        }

        #endregion

        #region Other

        /// <summary>
        /// Adds one header per non-empty section, then that section's Count details read from
        /// Details starting at its Offset. For example, a section with Offset 3 and Count 2 adds a
        /// header, then Details[3] and Details[4]. A section with Count 0 adds nothing, not even a
        /// header.
        /// </summary>
        public void ReloadCollection()
        {
            if (viewModel is null)
            {
                // With no view model the list is emptied and the RecyclerView is notified, so no
                // old rows stay on screen.
                internalCollection = new Tuple<EItemType, Object>[0];
                NotifyDataSetChanged();
                return;
            }

            // The capacity is only a sizing hint. The list ends up holding one entry per non-empty
            // section plus that section's details.
            List<Tuple<EItemType, Object>>? newDataSet = new List<Tuple<EItemType, object>>(viewModel.Sections.Count +
                                                                                            viewModel.Details.Count);

            for (int i = 0; i < viewModel.Sections.Count; ++i)
            {
                IInformationSection? section = viewModel.Sections[i];

                if (section.Count > 0)
                {
                    newDataSet.Add(new Tuple<EItemType, Object>(EItemType.Header, section));

                    for (int j = 0; j < section.Count; ++j)
                    {
                        int detailIndex = j + section.Offset;
                        newDataSet.Add(new Tuple<EItemType, Object>(EItemType.Value, viewModel.Details[detailIndex]));
                    }
                }
            }

            internalCollection = newDataSet;
            NotifyDataSetChanged();
        }

        private void OnViewModelSet(IInformationViewModel? infoViewModel)
        {
            bool anyChanges = false;

            if (viewModel != infoViewModel)
            {
                viewModel = infoViewModel;
                anyChanges = true;
            }

            if (anyChanges)
            {
                ReloadCollection();
            }
        }

        /// <summary>
        /// Maps the clicked view to its position and ignores views with no position (NoPosition).
        /// Header entries are ignored as well. A value runs its link command in preference to its
        /// search command, in the same order GetItemViewType uses.
        /// </summary>
        public void OnClick(View? v)
        {
            int position = ParentRecyclerView!.GetChildAdapterPosition(v!);

            if (position != RecyclerView.NoPosition)
            {
                Tuple<EItemType, Object>? item = internalCollection![position];

                if (item.Item1 == EItemType.Value)
                {
                    IInformationValue? infoValue = item.Item2 as IInformationValue;

                    if (infoValue!.CanLink)
                    {
                        infoValue.CommandLinkTo.ExecuteIfAble();

                    }
                    else if (infoValue!.CanSearch)
                    {
                        infoValue.CommandSearch.ExecuteIfAble();
                    }
                }
            }
        }

        #endregion
    }
}
