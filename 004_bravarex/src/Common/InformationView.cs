/*
 * Fragment that shows an information view model as an artwork image above a vertical list filled
 * by an InformationAdapter. OnCreateView creates the adapter once and reuses it when the view is
 * recreated. Property-change handlers push the view model into the adapter when its sections
 * change and reload the artwork when its metadata changes.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.ValueConverters.MediaMetadata;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Common
{
    internal class InformationView : BaseFragment<IInformationViewModel>, IDialogDisplayedContentWithNoHeader
    {
        private RecyclerView? infoList;
        private InformationAdapter? adapter;
        private ImageView? imageView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View? view = inflater.Inflate(Resource.Layout.InformationViewFragment, container, false);
            infoList = view?.FindViewById<RecyclerView>(Resource.Id.InformationList);
            imageView = view?.FindViewById<ImageView>(Resource.Id.InformationViewImage);
            // ??= keeps the existing adapter if the view is recreated, so the adapter's view model
            // carries over to the new list.
            adapter ??= new InformationAdapter();
            infoList!.SetAdapter(adapter);
            infoList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            return view!;
        }

        /// <summary>
        /// Each handler runs when the view model raises that property name. Both do nothing until
        /// the view has been created.
        /// </summary>
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add("Metadata", UpdateArtwork);
            propertyChangeHandlers.Add("Sections", UpdateAdapter);
        }

        private void UpdateAdapter()
        {
            if (adapter is not null)
            {
                // The view model refills its sections in place, and the adapter's setter only
                // reloads for a new instance, so the adapter is reloaded here.
                adapter.ViewModel = ViewModel;
                adapter.ReloadCollection();
            }
        }

        /// <summary>
        /// Requests the best available artwork from the metadata. A failed load shows the notfound
        /// drawable.
        /// </summary>
        private void UpdateArtwork()
        {
            if (imageView is not null)
            {
                string artworkPath = MediaMetadataArtworkValueConverter.Convert(ViewModel.Metadata,
                    EDesiredArtworkQuality.BestAvailable, false);

                imageView.SetNewImagePath(artworkPath,
                    false, Resource.Drawable.notfound, Resource.Drawable.notfound);
            }
        }
    }
}
