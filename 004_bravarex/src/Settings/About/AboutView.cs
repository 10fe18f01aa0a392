/*
 * Shows a settings page with three read-only text labels for version, quality and extra
 * information, all filled from the view model. OnCreateView inflates the layout and caches the
 * labels in fields. RegisterPropertyChangeHandlers maps each view-model property name to an update
 * method, and that method copies the value into the matching label. Each update method does
 * nothing while its label field is still null, which is the case if a change arrives before
 * OnCreateView has run.
 */
using System;
using Android.Views;
using Android.Widget;
using bravarex.Core.Settings.About.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Settings.About
{
    [Page(Label = "About", Icon = Resource.Drawable.ic_action_device, Order = 70)]
    class AboutView : BaseFragment<IAboutViewModel>
    {
        private TextView versionLabel;
        private TextView qualityLabel;
        private TextView informationLabel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_setting_about, container, false);

            this.versionLabel = view.FindViewById<TextView>(Resource.Id.aboutVersion);
            this.qualityLabel = view.FindViewById<TextView>(Resource.Id.aboutQuality);
            this.informationLabel = view.FindViewById<TextView>(Resource.Id.aboutExtraInformation);
            
            return view;
        }

        /// <summary>
        /// Returns null while no view model is bound instead of throwing.
        /// </summary>
        protected override string PageTitle => this.ViewModel?.PageTitle;

        protected override void RegisterPropertyChangeHandlers(
            System.Collections.Generic.IDictionary<string, Action> propertyChangeHandlers)
        {
            // Keys come from nameof, so renaming a view-model property renames the key along with
            // it.
            propertyChangeHandlers.Add(
                nameof(this.ViewModel.Version), 
                this.UpdateVersion);
            
            propertyChangeHandlers.Add(
                nameof(this.ViewModel.Quality),
                this.UpdateQuality);
            
            // OSVersion has no label of its own and is shown in the extra-information label.
            propertyChangeHandlers.Add(
                nameof(this.ViewModel.OSVersion),
                this.UpdateOsVersion);
        }

        private void UpdateVersion()
        {
            if (this.versionLabel != null)
            {
                this.versionLabel.Text = this.ViewModel.Version;
            }
        }
        
        private void UpdateQuality()
        {
            if (this.qualityLabel != null)
            {
                this.qualityLabel.Text = this.ViewModel.Quality;
            }
        }

        private void UpdateOsVersion()
        {
            if (this.informationLabel != null)
            {
                this.informationLabel.Text = this.ViewModel.OSVersion;
            }
        }
    }
}
