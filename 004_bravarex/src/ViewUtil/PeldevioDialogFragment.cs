/*
 * Hosts a modal dialog that shows a stack of child fragments managed by a
 * ContainerFragmentPresenter, and keeps the header's title and right-hand button in step with the
 * presenter's current fragment. Close and right-hand button clicks are passed on to the current
 * fragment. Back and volume key presses are passed on to it as well. The presenter is created in
 * OnAttach and disposed in OnDetach, so OnCreateView, which calls presenter.Init, depends on
 * running between them. When the presenter removes a fragment, the view model registered under
 * that fragment's tag is removed from the registry and disposed.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Java.Lang;
using bravarex.Extensions;
using MvvmCross;
using CyreTro.Os.App;
using System;

namespace bravarex.ViewUtil
{
	// Fragment that hosts a dialog, which may contain multiple nested fragments.
    internal class PeldevioDialogFragment : AndroidX.Fragment.App.DialogFragment, View.IOnClickListener, IDialogInterfaceOnKeyListener
    {
        /// <summary>
        /// Shown only while the current fragment implements IRequiresRHSDialogButton; hidden
        /// otherwise.
        /// </summary>
        private Button dialogRHSButton;
        private TextView dialogTitleLabel;
        private IDisposable presenterChangeSubscription;
        /// <summary>
        /// Built once in OnAttach so that UpdateDialogHeader posts the same instance on every call.
        /// </summary>
        private Runnable dialogUpdateAction;


        private ContainerFragmentPresenter presenter;


        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            // Child fragments go into fragmentContentsLayout through ChildFragmentManager, so they
            // are nested inside this dialog rather than in the activity.
            presenter = new ContainerFragmentPresenter("Modal", Resource.Id.fragmentContentsLayout, ChildFragmentManager,
                Mvx.IoCProvider.Resolve<IViewModelRegistry>(), "_MODAL_ROOT_");

            // The subscription is kept so OnDetach can dispose it.
            presenterChangeSubscription = presenter.OnFragmentRemoved.Subscribe(OnFragmentRemoved);

            dialogUpdateAction = new Runnable(DoUpdateDialogToolbar);
        }


        public override void OnDetach()
        {
            base.OnDetach();

            // The subscription is disposed before the presenter, and both are nulled, so a later
            // OnAttach starts with fresh instances.
            presenterChangeSubscription?.Dispose();
            presenterChangeSubscription = null;

            presenter?.Dispose();
            presenter = null;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if(outState != null)
            {
                // On recreation, this same bundle reaches OnCreateView, and presenter.Init reads
                // it back there.
                presenter?.SaveInstanceState(outState);
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetStyle(StyleNormal, Resource.Style.MyDialogTheme);
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View theView = inflater.Inflate(Resource.Layout.fragment_dialog, container, false);

            theView.FindViewById(Resource.Id.dialogCloseButton).SetOnClickListener(this);
            dialogRHSButton = theView.FindViewById<Button>(Resource.Id.dialogRHSButton);
            dialogRHSButton.SetOnClickListener(this);
            dialogTitleLabel = theView.FindViewById<TextView>(Resource.Id.dialogTitle);

            // Runs after the layout is inflated, with the saved bundle, or null on a first show.
            presenter.Init(savedInstanceState);

            return theView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            if (presenter != null)
            {
                // The header is filled only once the view exists, because DoUpdateDialogToolbar
                // finds headerLayout through View.
                DoUpdateDialogToolbar();
            }
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dlg = base.OnCreateDialog(savedInstanceState);
            // Key events go to the dialog window, not to the fragment, so the listener is attached
            // here.
            dlg.SetOnKeyListener(this);
            return dlg;
        }


        public IContainerFragmentPresenter Presenter => presenter;

		/// <summary>
		/// The update runs later on the main thread, so this can be called from any thread.
		/// </summary>
		public void UpdateDialogHeader()
		{
			var handler = ContextCompat.GetMainExecutor(Context);
			handler.Execute(dialogUpdateAction);
		}

		private void DoUpdateDialogToolbar()
		{
			if (Presenter == null)
            {
                Do.DebugAssert("No presenter m8");
                return;
            }

			var headerLayout = View.FindViewById(Resource.Id.headerLayout);

			// Content that wants no header hides the whole header, and its title and button are
			// left untouched.
			if (Presenter.CurrentFragment is IDialogDisplayedContentWithNoHeader)
			{
				headerLayout.Visibility = ViewStates.Gone;
				return;
			}

			headerLayout.Visibility = ViewStates.Visible;

			if (Presenter.CurrentFragment is IDialogDisplayedContent content)
            {
                dialogTitleLabel.Text = content.DialogTitle;
            }

			if (Presenter.CurrentFragment is IRequiresRHSDialogButton rhsButtonContent)
			{
				dialogRHSButton.Text = rhsButtonContent.DialogButtonTitle;
				dialogRHSButton.Enabled = rhsButtonContent.DialogButtonEnabled;
				dialogRHSButton.Visibility = ViewStates.Visible;
				// Gives the content a way to re-run this update when its button state changes; it
				// is reassigned on every update.
				rhsButtonContent.RefreshDialogButton = () => { DoUpdateDialogToolbar(); };
			}
			else
			{
				dialogRHSButton.Visibility = ViewStates.Gone;
			}
		}

		public bool OnKey(IDialogInterface dialog, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            var fragment = presenter.CurrentFragment as IBaseFragment;

            // Captures 'back' keypress.
            const Keycode kKeyCodeBackPress = Keycode.Back;

			// Back is handled on key up and always consumed, even with no fragment or a command
			// that cannot run, so navigation is left entirely to the fragment's command.
			if (keyCode == kKeyCodeBackPress && e.Action == KeyEventActions.Up)
            {
                fragment?.CommandNavigateBack?.ExecuteIfAble();

                return true;
            }

            const Keycode kKeyCodeVolumeUpPress = Keycode.VolumeUp;
            
            if (keyCode == kKeyCodeVolumeUpPress && e.Action == KeyEventActions.Down)
            {
                // Returns whether the command ran; false leaves the key to default handling, such
                // as changing the volume.
                return fragment?.CommandPhysicalVolumeUpPressed?.ExecuteIfAble() ?? false;
            }

            const Keycode kKeyCodeVolumeDownPress = Keycode.VolumeDown;

            if (keyCode == kKeyCodeVolumeDownPress && e.Action == KeyEventActions.Down)
            {
                return fragment?.CommandPhysicalVolumeDownPressed?.ExecuteIfAble() ?? false;
            }

            return false;
        }


		private void OnFragmentRemoved(string viewModelTag)
        {
            // Uses the same tag that identified the removed fragment's view model.
            Mvx.IoCProvider.Resolve<IViewModelRegistry>().RemoveAndDisposeViewModel(viewModelTag);
        }

		public void OnClick(View v)
        {
            // The right-hand button is matched by reference; the close button is matched by id.
            if (v == dialogRHSButton)
            {
				if (Presenter.CurrentFragment is IRequiresRHSDialogButton dialogButtonContent)
				{
					dialogButtonContent.OnDialogButtonPressed?.Invoke();
				}
			}
            else if (v.Id == Resource.Id.dialogCloseButton)
            {
                if(Presenter.CurrentFragment is IDialogDisplayedContent displayedContent)
                {
                    displayedContent.OnClose?.Invoke();
                }
            }
        }
    }
}
