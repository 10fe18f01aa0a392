/*
 * Renders a registration form as a RecyclerView list, choosing one of six row kinds for each item.
 * When a collection is set, the run of leading items whose content type is Space is counted, and
 * those positions become empty Space rows whatever their item type. Every other position maps its
 * form item type to a view type. OnCreateViewHolder builds the matching holder, and
 * OnBindViewHolder passes the item to that holder's Bind, so the holder can write user edits back
 * into the item.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Settings.ProductRegistration.ViewModels;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;

namespace bravarex.Settings.ProductRegistration {
    internal class ProductRegistrationFormAdapter : PeldevioRecyclerViewAdapter<IRegistrationFormItem> {
        public ProductRegistrationFormAdapter(Context ctx) => this.ctx = ctx;

        public override IReadOnlyList<IRegistrationFormItem> Collection {
            set {
                // The offset is reset first, so a new or null collection never keeps the count
                // from the previous one.
                itemOffset = 0;
                if (value != null) {
                    // Only a leading run counts. For example, Space, Space, TextEntry gives
                    // itemOffset 2, while TextEntry, Space gives 0.
                    while (itemOffset < value.Count && value[itemOffset].ContentType == ERegistrationFormItemContentType.Space) {
                        itemOffset++;
                    }
                }
                base.Collection = value;
            }
        }

        public override int GetItemViewType(int position) {
            var item = GetItemAt(position);

            // Positions inside the leading run are typed as Space no matter what their item's Type
            // says.
            if (position < itemOffset) {
                return kItemTypeSpace;
            }

            return item.Type switch {
                ERegistrationFormItemType.Display => kItemTypeDisplay,
                ERegistrationFormItemType.TextEntry => kItemTypeTextEntry,
                ERegistrationFormItemType.Picker => kItemTypePicker,
                ERegistrationFormItemType.Segment => kItemTypeSegment,
                ERegistrationFormItemType.Switch => kItemTypeSwitch,
                ERegistrationFormItemType.Button => kItemTypeSpace,
                _ => throw new Exception("Unknown form item type"),
            };
        }

        /// <summary>
        /// Space rows use a bare Space widget instead of an inflated layout. The label layout's
        /// root must be a TextView and the entry layout's root an EditText, because the binding
        /// code and the text entry holder cast the whole item view to those types.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => viewType switch {
            kItemTypeSpace => new PeldevioRecyclerViewViewHolder(new Space(ctx)),
            kItemTypeDisplay => new PeldevioRecyclerViewViewHolder(LayoutInflater.Inflate(Resource.Layout.product_registration_form_label_item, parent, false)),
            kItemTypeTextEntry => new ProductRegistrationTextEntryViewHolder(LayoutInflater.Inflate(Resource.Layout.product_registration_form_entry_item, parent, false)),
            kItemTypePicker => new ProductRegistrationPickerViewHolder(LayoutInflater.Inflate(Resource.Layout.product_registration_form_picker_item, parent, false)),
            kItemTypeSegment => new ProductRegistrationSegmentViewHolder(LayoutInflater.Inflate(Resource.Layout.product_registration_form_segment_item, parent, false)),
            kItemTypeSwitch => new ProductRegistrationSwitchViewHolder(LayoutInflater.Inflate(Resource.Layout.product_registration_form_switch_item, parent, false)),
            _ => throw new Exception("Unknown view type."),
        };

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            // The view type is recomputed from the position, so it follows the current collection
            // and offset.
            int itemViewType = GetItemViewType(position);
            var item = GetItemAt(position);
            switch (itemViewType) {
                case kItemTypeDisplay:
                    ((TextView)holder.ItemView).Text = item.Title;
                    break;
                case kItemTypeTextEntry:
                    ((ProductRegistrationTextEntryViewHolder)holder)?.Bind(item);
                    break;
                case kItemTypePicker:
                    ((ProductRegistrationPickerViewHolder)holder)?.Bind(item);
                    break;
                case kItemTypeSegment:
                    ((ProductRegistrationSegmentViewHolder)holder)?.Bind(item);
                    break;
                case kItemTypeSwitch:
                    ((ProductRegistrationSwitchViewHolder)holder)?.Bind(item);
                    break;
                // Space rows carry no data to bind.
                case kItemTypeSpace:
                    break;
                default:
                    throw new Exception("Unknown view type.");
            }
        }

        private readonly Context ctx;
        private const int kItemTypeSpace = 0;
        private const int kItemTypeDisplay = 1;
        private const int kItemTypeTextEntry = 2;
        private const int kItemTypePicker = 3;
        private const int kItemTypeSegment = 4;
        private const int kItemTypeSwitch = 5;

        private int itemOffset;
    }
}
