/*
 * Shows artwork full screen in a headerless dialog, and a tap on it runs CommandDismiss. The image
 * comes from the view model's ArtworkUri stream rather than a property. The subscription is
 * replaced whenever a view model is set and disposed with the view.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using bravarex.Core.Artwork;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Common
{
    /// <summary>
    /// The artwork full screen, in a dialog without a header; a tap on it dismisses it.
    /// </summary>
    internal class FullscreenArtworkView : BaseFragment<IFullscreenArtworkViewmodel>, View.IOnClickListener, IDialogDisplayedContentWithNoHeader
    {
        private ImageView artwork;
        private IDisposable artworkSubscription;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_fullscreen_artwork, container, false);
            artwork = view.FindViewById<ImageView>(Resource.Id.FullscreenArtwork_Image);
            artwork.SetOnClickListener(this);
            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // The old subscription goes first, so a previous view model's artwork cannot overwrite
            // the new one.
            artworkSubscription?.Dispose();
            artworkSubscription = null;

            // The artwork is a subject, not a property: each new value is shown as it comes.
            if (ViewModel?.ArtworkUri != null && artwork != null)
            {
                // The ?. guards against a value arriving after the image view is dropped.
                artworkSubscription = ViewModel.ArtworkUri.Subscribe(uri => artwork?.SetNewImagePath(uri, false, Resource.Drawable.albumart_fullscreen_placeholder, Resource.Drawable.albumart_fullscreen_placeholder));
            }
        }

        public override void OnDestroyView()
        {
            // Disposing before the image view is cleared stops later values from reaching a
            // destroyed view.
            artworkSubscription?.Dispose();
            artworkSubscription = null;
            artwork = null;
            base.OnDestroyView();
        }

        public void OnClick(View v)
        {
            ViewModel?.CommandDismiss.ExecuteIfAble();
        }
    }
}
