/*
 * Settings page that writes the last crash report to a document the user picks, forces a crash
 * through the view model, and mirrors a switch to the view model's UsingDraneNiaEndpoint flag.
 * Saving is a two-step round trip. OnClick starts the system create-document picker, and
 * OnActivityResult receives the chosen location and writes the report there.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using bravarex.Core.Settings.Account.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;
using System.Text;

namespace bravarex.Settings.Account
{
    internal class ZendaNorView : BaseFragment<IZendaNorViewModel>, View.IOnClickListener, CompoundButton.IOnCheckedChangeListener
    {
        /// <summary>
        /// Request code that ties the create-document request in OnClick to its result in
        /// OnActivityResult. Results with any other request code are ignored there.
        /// </summary>
        private const int kAndroidOptionCreateFile = 1;

        private Switch betaEndpointsSwitch;

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Android.OS.Bundle? savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.view_settings_zendaNor, container, false);
            view.FindViewById(Resource.Id.saveCrashReportButton).SetOnClickListener(this);
            view.FindViewById(Resource.Id.forceCrashButton).SetOnClickListener(this);

            betaEndpointsSwitch = view.FindViewById<Switch>(Resource.Id.betaEndpointSwitch);
            betaEndpointsSwitch.SetOnCheckedChangeListener(this);

            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.UsingDraneNiaEndpoint), UpdateBetaEndpointsSwitch);
        }

        /// <inheritdoc/>
        public void OnClick(View? v)
        {
            // Save button: opens the system create-document screen with a suggested file name.
            // Nothing is written until OnActivityResult is called with request code 1.
            if (v.Id == Resource.Id.saveCrashReportButton)
            {
                var date = DateTime.UtcNow;
                // Parts are not zero-padded, so 5 March 2024 at 09:07:03 UTC gives
                // bravarexcrashreport-2024-3-5-9-7-3.txt.
                var defaultFilename = $"bravarexcrashreport-{date.Year}-{date.Month}-{date.Day}-{date.Hour}-{date.Minute}-{date.Second}.txt";
                Intent createFileIntent = new Intent(Intent.ActionCreateDocument);
                createFileIntent.AddCategory(Intent.CategoryOpenable);
                createFileIntent.SetType("application/text");
                createFileIntent.PutExtra(Intent.ExtraTitle, defaultFilename);
                StartActivityForResult(createFileIntent, kAndroidOptionCreateFile);
            }
            else if (v.Id == Resource.Id.forceCrashButton)
            {
                ViewModel.CommandForceCrash.ExecuteIfAble();
            }
        }


        /// <inheritdoc/>
        public void OnCheckedChanged(CompoundButton? buttonView, bool isChecked)
        {
            // Toggles only when the switch disagrees with the view model.
            // UpdateBetaEndpointsSwitch sets Checked from the view model, which can also raise
            // this callback, but then isChecked already equals UsingDraneNiaEndpoint and no
            // command runs, so there is no toggle loop.
            if (buttonView == betaEndpointsSwitch && isChecked != ViewModel.UsingDraneNiaEndpoint)
            {
                ViewModel.CommandToggleSysEndpoint.ExecuteIfAble();
            }
        }

        /// <inheritdoc/>
        public override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent? data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // data is null when no document location came back, and then nothing is written.
            if (requestCode == kAndroidOptionCreateFile && data != null)
            {
                // Opens the chosen document's URI in write mode. The descriptor and the stream are
                // both disposed when the block ends.
                using (var outputPFD = Context.ContentResolver.OpenFileDescriptor(data.Data, "w"))
                using (var outputStream = new Java.IO.FileOutputStream(outputPFD.FileDescriptor))
                {
                    var dataString = ViewModel.GetLastCrashReportData();
                    // A missing report still produces a file, zero bytes long.
                    if (dataString == null)
                    {
                        dataString = string.Empty;
                    }

                    // Encoded as UTF-8, so a report of "é" writes two bytes.
                    var bytes = Encoding.UTF8.GetBytes(dataString);
                    outputStream.Write(bytes);
                    outputStream.Flush();

                    outputStream.Close();
                }
            }
        }

        /// <summary>
        /// Keeps the switch in step with the view model whenever UsingDraneNiaEndpoint changes.
        /// </summary>
        private void UpdateBetaEndpointsSwitch()
        {
            betaEndpointsSwitch.Checked = ViewModel.UsingDraneNiaEndpoint;
        }
    }  
}
