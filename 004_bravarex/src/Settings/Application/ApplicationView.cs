/*
 * General settings page with three switches (root on reselect, verbose image logging, physical
 * volume keys), six menu entries hosted as child fragments (layout, play mode, auto lock,
 * appearance, current and preferred subnet), and a clear-image-cache row. A row click runs that
 * row's view-model command. A switch change runs its toggle command only when the new state
 * differs from the view model. View-model changes write back into a switch only when the values
 * differ, so the two directions do not retrigger each other. Each menu entry gets a title from a
 * string resource and an option text converted from the view-model value.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AlertDialog = Android.App.AlertDialog;
using bravarex.Core.Settings.Application.ViewModels;
using bravarex.Extensions;
using bravarex.ValueConverters.Settings;
using bravarex.ViewUtil;
using Android.OS;
using Android.Runtime;
using bravarex.Core.ValueConverters.Settings;
using Page = bravarex.ViewUtil.Page;
using View = Android.Views.View;

namespace bravarex.Settings.Application
{
    [Page(Label = "General", Icon = Resource.Drawable.ic_action_preferences, Order = 10)]
    class ApplicationView : BaseFragment<IApplicationViewModel>, View.IOnClickListener, CompoundButton.IOnCheckedChangeListener
    {
        private Switch rootOnReselectSwitch;
        private Switch physicalVolumeKeysSwitch;
        private ApplicationMenuEntry layoutPreference;
        private ApplicationMenuEntry playModePreference;
        private ApplicationMenuEntry autoLockPreference;
        private ApplicationMenuEntry appearancePreference;
        private Switch verboseImageLoggingSwitch;
        private ApplicationMenuEntry currentNetworkPreferrence;
        private ApplicationMenuEntry preferredNetworkPreferrence;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_setting_application, container, false);
            
            view
                .FindViewById<ScrollView>(Resource.Id.settings_scrollview)
                .ConfigureNowPlayingBarPadding();

            rootOnReselectSwitch = view.FindViewById<Switch>(Resource.Id.rootOnReselect);
            verboseImageLoggingSwitch = view.FindViewById<Switch>(Resource.Id.verbose_image_logging);
            physicalVolumeKeysSwitch = view.FindViewById<Switch>(Resource.Id.physical_volume_control);
            
            // The entries are child fragments declared in the layout and found by id after
            // inflation. If one is not found, its field stays null and its update method skips. A
            // fragment of another type makes the cast throw InvalidCastException.
            layoutPreference = (ApplicationMenuEntry)ChildFragmentManager.FindFragmentById(Resource.Id.setting_layoutPreference);
            playModePreference = (ApplicationMenuEntry)ChildFragmentManager.FindFragmentById(Resource.Id.setting_playModePreferenece);
            autoLockPreference = (ApplicationMenuEntry)ChildFragmentManager.FindFragmentById(Resource.Id.setting_autoLockPreference);
            appearancePreference = (ApplicationMenuEntry)ChildFragmentManager.FindFragmentById(Resource.Id.setting_appearance);
            currentNetworkPreferrence = (ApplicationMenuEntry)ChildFragmentManager.FindFragmentById(Resource.Id.setting_currentNetworkPreferrence);
            preferredNetworkPreferrence = (ApplicationMenuEntry)ChildFragmentManager.FindFragmentById(Resource.Id.setting_preferredNetworkPreferrence);
            
            // Listeners are attached before any view-model values arrive. Setting Checked in code
            // also reaches OnCheckedChanged, which is why the handlers compare values before
            // toggling.
            rootOnReselectSwitch.SetOnCheckedChangeListener(this);
            verboseImageLoggingSwitch.SetOnCheckedChangeListener(this);
            physicalVolumeKeysSwitch.SetOnCheckedChangeListener(this);

            // hide appearance selection on older devices which only support light mode
            if ((int)Build.VERSION.SdkInt < 29)
            {
                // The appearance row is only hidden. It still gets a click listener below, and its
                // fragment field is still filled.
                view.FindViewById(Resource.Id.setting_appearance).Visibility = ViewStates.Gone;    
            }
            
            // Every id registered here has a matching case in OnClick. The physical volume switch
            // is not registered for clicks and is handled through OnCheckedChanged.
            view.FindViewById(Resource.Id.setting_layoutPreference).SetOnClickListener(this);
            view.FindViewById(Resource.Id.setting_playModePreferenece).SetOnClickListener(this);
            view.FindViewById(Resource.Id.setting_autoLockPreference).SetOnClickListener(this);
            view.FindViewById(Resource.Id.setting_appearance).SetOnClickListener(this);
            view.FindViewById(Resource.Id.clearImageCache_setting).SetOnClickListener(this);
            view.FindViewById(Resource.Id.setting_currentNetworkPreferrence).SetOnClickListener(this);
            view.FindViewById(Resource.Id.setting_preferredNetworkPreferrence).SetOnClickListener(this);

            return view;
        }

        protected override string PageTitle => this.ViewModel?.PageTitle;

        protected override void 
            RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            // Each key is a view-model property name, and each handler refreshes exactly one
            // control.
            propertyChangeHandlers.Add(
                nameof(this.ViewModel.RootOnReselect),
                this.UpdateRootOnReselect);
            
            propertyChangeHandlers.Add(
                nameof(this.ViewModel.CurrentUpnpLayoutPreference),
                this.UpdateLayoutPreference);
            
            propertyChangeHandlers.Add(
                nameof(this.ViewModel.CurrentDefaultPlayModePreference),
                this.UpdatePlayModePreference);

            propertyChangeHandlers.Add(
                nameof(this.ViewModel.CurrentAutoLockPreference),
                this.UpdateAutoLockPreference);

            propertyChangeHandlers.Add(
                nameof(this.ViewModel.VerboseImageLogging),
                this.UpdateVerboseImageLogging);

            propertyChangeHandlers.Add(
                nameof(this.ViewModel.CurrentSubnet),
                this.UpdateCurrentNetwork);     

            propertyChangeHandlers.Add(
                nameof(this.ViewModel.PreferredSubnet),
                this.UpdatePreferredNetwork);
            
            propertyChangeHandlers.Add(
                nameof(this.ViewModel.CurrentAppAppearancePreference),
                this.UpdateAppearancePreference);

            propertyChangeHandlers.Add(
                nameof(this.ViewModel.PhysicalVolumeButtonsControlDSMVolume),
                this.UpdatePhysicalButtonVolumePreference);
        }

        public void OnClick(View v)
        {
            // Ids without a case do nothing. Each command runs with no argument.
            switch (v.Id)
            {
                case Resource.Id.setting_layoutPreference:
                    this.ViewModel.CommandSetUpnpLayoutPreference.ExecuteIfAble();
                    break;
                case Resource.Id.setting_playModePreferenece:
                    this.ViewModel.CommandSetPlayModePreference.ExecuteIfAble();
                    break;
                case Resource.Id.setting_autoLockPreference:
                    this.ViewModel.CommandSetNewAutoLockPreference.ExecuteIfAble();
                    break;
                case Resource.Id.clearImageCache_setting:
                    this.ViewModel.CommandClearImageCache.ExecuteIfAble();
                    break;
                case Resource.Id.setting_currentNetworkPreferrence:
                    this.ViewModel.CommandSetCurrentSubnet.ExecuteIfAble();
                    break;
                case Resource.Id.setting_preferredNetworkPreferrence:
                    this.ViewModel.CommandSetPreferredSubnet.ExecuteIfAble();
                    break;
                case Resource.Id.setting_appearance:
                    this.ViewModel.CommandSetAppAppearancePreference.ExecuteIfAble();
                    break;
                case Resource.Id.physical_volume_control:
                    // CommandTogglePhysicalVolumeButtonsControlDSMVolume does not take a boolean, can't use this here.
                    break;
            }
        }

        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            // Example: the user turns the rootOnReselect switch on while RootOnReselect is false,
            // so true != false and the toggle runs. When the view model then raises
            // RootOnReselect, UpdateRootOnReselect sees Checked already equal to the new value and
            // writes nothing, so no second toggle fires.
            if (buttonView.Id == Resource.Id.rootOnReselect)
            {
                if (isChecked != this.ViewModel.RootOnReselect)
                {
                    // Toggle commands take no value, so the guard is what keeps the switch and the
                    // view model from flipping out of step.
                    this.ViewModel.CommandToggleReselectRoot.ExecuteIfAble();
                }
            }
            else if (buttonView.Id == Resource.Id.verbose_image_logging)
            {
                if (isChecked != this.ViewModel.VerboseImageLogging)
                {
                    this.ViewModel.CommandToggleVerboseImageLogging.ExecuteIfAble();
                }
            }
            else if (buttonView.Id == Resource.Id.physical_volume_control)
            {
                if (isChecked != this.ViewModel.PhysicalVolumeButtonsControlDSMVolume)
                {
                    this.ViewModel.CommandTogglePhysicalVolumeButtonsControlDSMVolume.ExecuteIfAble();
                }
            }
        }
        
        private void UpdateRootOnReselect()
        {
            // Writes only on a mismatch. An unconditional write would still re-enter
            // OnCheckedChanged, where the equality check would then be the only protection.
            if (this.rootOnReselectSwitch != null 
                && this.rootOnReselectSwitch.Checked != this.ViewModel.RootOnReselect)
            {
                this.rootOnReselectSwitch.Checked = this.ViewModel.RootOnReselect;
            }
        }
        
        private void UpdateLayoutPreference()
        {
            if (layoutPreference != null)
            {
                // The title is set on every update, so the entry has a label as soon as the first
                // value arrives.
                layoutPreference.Title = Context.GetString(Resource.String.general_upnpPreference);
                // The enum is turned into display text through TextProvider, and that text is then
                // passed with the context through EmptyTitleValueConverter before it is shown.
                layoutPreference.Option = EmptyTitleValueConverter.Convert(
                    Context, EUpnpLayoutPreferenceToStringValueConverter.Convert(
                        this.ViewModel.CurrentUpnpLayoutPreference, TextProvider));
            }
        }

        private void UpdatePlayModePreference()
        {
            if (playModePreference != null)
            {
                playModePreference.Title = Context.GetString(Resource.String.general_playModePreference);
                playModePreference.Option = EmptyTitleValueConverter.Convert(
                    Context, EDefaultPlayPreferenceToStringValueConverter.Convert(
                        this.ViewModel.CurrentDefaultPlayModePreference, TextProvider));
            }
        }

        private void UpdateAutoLockPreference()
        {
            if (autoLockPreference != null)
            {
                autoLockPreference.Title = Context.GetString(Resource.String.general_autoLockPreference);
                autoLockPreference.Option = EmptyTitleValueConverter.Convert(
                    Context, EAutoLockPreferenceToStringValueConverter.Convert(
                        this.ViewModel.CurrentAutoLockPreference, TextProvider));
            }
        }

        private void UpdateAppearancePreference()
        {
            if (this.appearancePreference != null)
            {
                this.appearancePreference.Title = Context.GetString(Resource.String.general_appAppearancePreferenceLabel);
                // Same conversion chain as the other enum-backed entries, with the
                // appearance-specific converter.
                this.appearancePreference.Option = EmptyTitleValueConverter.Convert(
                    Context, EAppAppearancePreferenceToStringValueConverter.Convert(
                        this.ViewModel.CurrentAppAppearancePreference,
                        TextProvider));
            }
        }

        private void UpdateVerboseImageLogging()
        {
            if (verboseImageLoggingSwitch != null 
                && verboseImageLoggingSwitch.Checked != this.ViewModel.VerboseImageLogging)
            {
                // Same mismatch guard as the other switches, so a view-model refresh does not run
                // the toggle command again.
                verboseImageLoggingSwitch.Checked = this.ViewModel.VerboseImageLogging;
            }
        }

        private void UpdatePhysicalButtonVolumePreference()
        {
            if (this.physicalVolumeKeysSwitch != null 
                && this.physicalVolumeKeysSwitch.Checked != this.ViewModel.PhysicalVolumeButtonsControlDSMVolume)
            {
                this.physicalVolumeKeysSwitch.Checked = this.ViewModel.PhysicalVolumeButtonsControlDSMVolume;
            }
        }

        private void UpdateCurrentNetwork() 
        {
            if (currentNetworkPreferrence != null)
            {
                currentNetworkPreferrence.Title = Context.GetString(Resource.String.general_current_subnet_label);
                // The subnet is already a string, so it skips the enum converter and goes straight
                // to EmptyTitleValueConverter.
                currentNetworkPreferrence.Option = EmptyTitleValueConverter.Convert(
                    Context, this.ViewModel.CurrentSubnet);
            }
        }

        private void UpdatePreferredNetwork() 
        {
            if (preferredNetworkPreferrence != null)
            {
                preferredNetworkPreferrence.Title = Context.GetString(Resource.String.general_preferred_subnet_label);
                // Same path as the current subnet, but it reads PreferredSubnet.
                preferredNetworkPreferrence.Option = EmptyTitleValueConverter.Convert(
                    Context, this.ViewModel.PreferredSubnet);
            }
        }
    }
}
