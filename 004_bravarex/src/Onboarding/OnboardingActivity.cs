/*
 * Hosts the onboarding flow: each step is shown as a fragment inside a ContainerFragmentPresenter,
 * and a shared header, progress bar, step title and a footer of up to two buttons sit around it.
 * The app presenter delivers IPresentationChange objects, either replayed from
 * PendingOnboardingChange in OnCreate or passed to HandlePresentationChange while the presenter
 * holds this activity between OnStart and OnStop. Show requests push a BackStackEntry per step,
 * register the step's inner view model under its fragment tag, push the fragments and rebuild the
 * chrome. Close requests unwire everything and finish. The local backstack mirrors the fragment
 * backstack: OnFragmentRemoved pops and disposes the top entry when the frame presenter reports a
 * removal.
 */
using System.ComponentModel;
using System.Reactive.Linq;
using Android.App;
using AndroidX.AppCompat.App;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Onboarding.ViewModel;
using bravarex.Core.Presentation;
using bravarex.Extensions;
using bravarex.ViewUtil;
using MvvmCross;
using MvvmCross.Commands;
using CyreTro.Os.App;

namespace bravarex.Onboarding;

/// <summary>
/// AdjustResize makes the window resize when the soft keyboard is shown, instead of panning the
/// content.
/// </summary>
[Activity(
    Label = "OnboardingActivity",
    Theme = "@style/AppTheme",
    WindowSoftInputMode = Android.Views.SoftInput.AdjustResize)]
public class OnboardingActivity : AppCompatActivity, Android.Views.View.IOnClickListener, IPropertyChangedHelperHost
{
    /// <summary>
    /// Pairs a fragment tag with the outer onboarding view model of that step; OnFragmentRemoved
    /// checks the tag against the removed fragment before popping.
    /// </summary>
    private class BackStackEntry
    {
        public BackStackEntry(string tag, IOnboardingViewModel viewModel)
        {
            Tag = tag;
            ViewModel = viewModel;
        }

        public string Tag { get; }

        public IOnboardingViewModel ViewModel { get; }
    }
    
    // NOTE. These must match the order in which buttons are added. See: Onboarding.xml.
    private const int LhsButton = 0;
    /// <summary>
    /// Also used as indexes into the current step's Buttons list, so footer button order and view
    /// model button order must agree.
    /// </summary>
    private const int RhsButton = 1;

    /// <summary>
    /// The top entry is always the visible step; an empty stack means no step has been shown yet,
    /// which HasViewModel reports.
    /// </summary>
    private readonly Stack<BackStackEntry> backstack;

    private readonly IBravarexAndroidPresenter presenter;
    private readonly ContainerFragmentPresenter framePresenter;
    private readonly PropertyChangedHelper propertyChangedHelper;

    private Android.Widget.Button? lhsButton;
    private Android.Widget.Button? rhsButton;

    /// <summary>
    /// Subscriptions to the current step's button view models, replaced every time the chrome is
    /// rebuilt.
    /// </summary>
    private IDisposable? button1Watcher;
    private IDisposable? button2Watcher;
    /// <summary>
    /// Alive only between OnStart and OnStop, so fragment removals are tracked only while the
    /// activity is started.
    /// </summary>
    private IDisposable? presenterWatcher;

    public OnboardingActivity()
    {
        backstack = new Stack<BackStackEntry>();

        // Resolved in the constructor, so the MvvmCross IoC container must be set up before
        // Android creates this activity.
        presenter = Mvx.IoCProvider!.Resolve<IBravarexAndroidPresenter>();
        
        framePresenter = new ContainerFragmentPresenter("Onboarding",
            Resource.Id.fragment_host, SupportFragmentManager,
            Mvx.IoCProvider!.Resolve<IViewModelRegistry>(), "_ONBOARDING_ROOT_");

        propertyChangedHelper = new PropertyChangedHelper(this);
        
        // Keyed by property name; these run when the visible step raises PropertyChanged, and all
        // together through RaiseAllPropertiesChanged.
        propertyChangedHelper.PropertyChangeHandlers.Add(nameof(IOnboardingViewModel.Progress), UpdateProgress);
        propertyChangedHelper.PropertyChangeHandlers.Add(nameof(IOnboardingViewModel.CurrentStep), UpdateCurrentStep);
    }

    protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        SetContentView(Resource.Layout.onboarding_activity);

        // Runs before any pending change is replayed, so restored fragment state is in place
        // before new fragments are pushed.
        framePresenter.Init(savedInstanceState);

        lhsButton = FindViewById<Android.Widget.Button>(Resource.Id.button_1);
        rhsButton = FindViewById<Android.Widget.Button>(Resource.Id.button_2);

        FindViewById(Resource.Id.button_1)?.SetOnClickListener(this);
        FindViewById(Resource.Id.button_2)?.SetOnClickListener(this);

        Do.Assert(presenter is not null);
        
        // A change raised before this activity existed is applied once and then cleared, so a
        // later OnCreate does not apply it again.
        if (presenter!.PendingOnboardingChange is not null)
        {
            HandlePresentationChange(presenter.PendingOnboardingChange);
            presenter.PendingOnboardingChange = null;
        }  
    }

    protected override void OnSaveInstanceState(Android.OS.Bundle outState)
    {
        base.OnSaveInstanceState(outState);
        framePresenter.SaveInstanceState(outState);
    }

    public override void OnBackPressed()
    {
        // Back sends the whole task to the background instead of popping a step or finishing
        // onboarding.
        MoveTaskToBack(true);
    }

    protected override void OnStart()
    {
        base.OnStart();
        presenterWatcher = SubscribeToBackEventsOnPresenter();

        presenter!.OnboardingActivity = this;
    }

    protected override void OnStop()
    {
        base.OnStop();
        
        presenter!.OnboardingActivity = null;
        presenterWatcher?.Dispose();
        presenterWatcher = null;
    }

    public bool HasView => true;

    public bool HasViewModel => backstack.Count > 0;

    /// <summary>
    /// When a change has both close and show requests, only the close branch runs.
    /// </summary>
    public void HandlePresentationChange(IPresentationChange changes)
    {
        var hasShowChange = changes.ShowRequests.Count > 0;
        var hasCloseChange = changes.CloseRequests.Count > 0;

        if (hasShowChange || hasCloseChange)
        {
            // Both buttons stay disabled until UpdateFragmentChrome sets Enabled from each
            // button's CommandCanExecute; on the close path they are never re-enabled because the
            // activity finishes.
            lhsButton!.Enabled = false;
            rhsButton!.Enabled = false;
        }

        if (hasCloseChange)
        {
            // NOTE. This assumes we can remove everything in one go.
            // For this app, at time of writing, we never do multiple back ops to take us to the root.
            Do.Assert(changes.CloseRequests.Count == framePresenter.BackstackCount - 1);

            // Unsubscribe from state change events.
            button1Watcher?.Dispose();
            button1Watcher = null;

            button2Watcher?.Dispose();
            button2Watcher = null;

            // Unsubscribe page-specific handlers.
            var current = backstack.Peek();
            // Unhooked before the fragments are popped, so Progress and CurrentStep handlers no
            // longer fire for a step being torn down.
            current.ViewModel.PropertyChanged -= propertyChangedHelper.OnViewModelPropertyChanged;

            // Pause (cached or fragments removed).
            // This also triggers another event which de-references... but we don't identify/remove the item at that point.
            framePresenter.PopToRoot(false);

            // Force close.
            Finish();
        }
        else if (hasShowChange)
        {
            // Ensure VMs exist.
            IViewModelRegistry vmRegistry = Mvx.IoCProvider!.Resolve<IViewModelRegistry>();

            List<string> tags = new List<string>(changes.ShowRequests.Count);

            // Iterate through change set.
            var oldVisibleEntry = backstack.Count > 0 ? backstack.Peek() : null;

            foreach (var changeSet in changes.ShowRequests)
            {
                // Requests are pushed in order, so with two requests the second one ends up on top
                // and becomes the visible step.
                var (iOnboardingVm, iInnerVm) = GetViewModelsFromRequest(changeSet);

                Do.Assert(iOnboardingVm is not null, "No onboarding step");
                Do.Assert(iInnerVm is not null, "Onboarding step has no inner VM mapped");

                var newOnboardingTag = FragmentFactory.FragmentTagFor(iInnerVm);

                // The check prevents adding the same tag twice when a step with the same inner
                // view model is shown again.
                if (!vmRegistry.Contains(newOnboardingTag))
                {
                    vmRegistry.AddViewModel(newOnboardingTag, iInnerVm);
                }
                
                var newPage = new BackStackEntry(newOnboardingTag, iOnboardingVm);

                backstack.Push(newPage);
                tags.Add(newOnboardingTag);
            }

            framePresenter.PushFragments(tags, true);
            
            // Update chrome.
            UpdateFragmentChrome();
            
            OnPresentedViewModelChanged(oldVisibleEntry);
        }
    }

    private void UpdateFragmentChrome()
    {
        // Rebuilds the header and footer from the top step's inner view model; it needs a
        // non-empty backstack.
        var currentEntry = backstack.TryPeek(out var current);
        Do.Assert(currentEntry);
        
        // Easier to refer to current onboarding step.
        var vm = current!.ViewModel;
        
        // Old watchers are disposed first, so button changes on the previous step no longer touch
        // the shared button views.
        button1Watcher?.Dispose();
        
        button1Watcher = null;

        button2Watcher?.Dispose();
        button2Watcher = null;

        // Configure header
        var shouldDisplayHeader = vm.InnerViewModel.ShowHeader;
        FindViewById(Resource.Id.header)!.Visibility = shouldDisplayHeader ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;

        // Configure buttons
        var buttons = vm.InnerViewModel.Buttons;
        
        var shouldDisplayFooter = buttons.Count > 0;
        FindViewById(Resource.Id.button_bar)!.Visibility = shouldDisplayFooter ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        
        if (shouldDisplayFooter)
        {
            // Only two button views exist, so the footer supports one or two buttons.
            Do.Assert(buttons.Count < 3);

            // First button.
            var iOnboardingButton = buttons[LhsButton];
            // Subscribes for later changes, then applies the current label and enabled state once
            // right away.
            button1Watcher = SubscribeToButtonPropertyChangedEvents(iOnboardingButton, lhsButton!);
            OnButtonChanged(lhsButton!, iOnboardingButton);

            // Optional second button.
            var hasSecondButton = buttons.Count > 1;
            rhsButton!.Visibility = hasSecondButton ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            FindViewById(Resource.Id.button_divider)!.Visibility = hasSecondButton ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;

            if (hasSecondButton)
            {
                var iOnboardingButton2 = buttons[RhsButton];
                button2Watcher = SubscribeToButtonPropertyChangedEvents(iOnboardingButton2, rhsButton!);
                OnButtonChanged(rhsButton!, iOnboardingButton2);
            }
        }
    }

    private void OnButtonChanged(Android.Widget.Button buttonView, OnboardingButton buttonViewModel)
    {
        buttonView.Text = buttonViewModel.Label;
        buttonView.Enabled = buttonViewModel.CommandCanExecute;
    }

    public void OnClick(Android.Views.View v)
    {
        if (v.Id == Resource.Id.button_1)
        {
            GetButtonCommand(LhsButton).ExecuteIfAble();
        }
        else if (v.Id == Resource.Id.button_2)
        {
            GetButtonCommand(RhsButton).ExecuteIfAble();
        }
    }

    /// <summary>
    /// Expects removals to happen from the top of the stack only; with an empty stack the event is
    /// ignored.
    /// </summary>
    private void OnFragmentRemoved(string fragmentTag)
    {
        // Remove ref to an item which has been popped from the backstack.
        if (!backstack.TryPeek(out var removed))
        {
            return;
        }

        Do.Assert(removed != null);
        Do.Assert(removed.Tag == fragmentTag);

        removed!.ViewModel.Dispose();
        backstack.Pop();
    }

    /// <summary>
    /// Returns null when no step is shown or the step has fewer buttons than the index, e.g. index
    /// 1 on a step with one button.
    /// </summary>
    private IMvxCommand? GetButtonCommand(int buttonIdx)
    {
        if (!backstack.TryPeek(out var onboardingStep))
        {
            return null;
        }
            
        var viewModel = onboardingStep!.ViewModel;
        return viewModel.InnerViewModel.Buttons.Count > buttonIdx
            ? viewModel.InnerViewModel.Buttons[buttonIdx].Command
            : null;
    }

    /// <summary>
    /// Moves the property-changed hook from the old top step to the new one, then
    /// RaiseAllPropertiesChanged runs the Progress and CurrentStep handlers so the chrome matches
    /// the new step at once.
    /// </summary>
    private void OnPresentedViewModelChanged(BackStackEntry? oldVisibleEntry)
    {
        Do.Assert(backstack.Count > 0);
        
        var nextVisibleEntry = backstack.Peek();

        if (oldVisibleEntry is not null)
        {
            oldVisibleEntry.ViewModel.PropertyChanged -= propertyChangedHelper.OnViewModelPropertyChanged;
        }
            
        if (nextVisibleEntry is not null)
        {
            nextVisibleEntry.ViewModel.PropertyChanged += propertyChangedHelper.OnViewModelPropertyChanged;
        }

        propertyChangedHelper.RaiseAllPropertiesChanged();
    }

    private void UpdateProgress()
    {
        var onboardingStep = backstack.Peek();
        // The cast truncates, so a Progress of 0.375 gives 37.
        var onboardingPercentage = (int)(onboardingStep.ViewModel.Progress * 100f);
        
        var indeterminate = false;
        var progress = FindViewById<Google.Android.Material.ProgressIndicator.LinearProgressIndicator>(Resource.Id.progress);
        // The second argument is the animate flag, so with indeterminate false the bar animates to
        // the new value.
        progress!.SetProgressCompat(onboardingPercentage, !indeterminate);
    }

    private void UpdateCurrentStep()
    {
        var current = backstack.Peek();
        var currentStep = current.ViewModel;

        // If the step has no inner view model the title is set to null.
        FindViewById<Android.Widget.TextView>(Resource.Id.step_title)!.Text = currentStep.InnerViewModel?.Title;
    }
    
    private IDisposable SubscribeToBackEventsOnPresenter()
    {
        Do.Assert(framePresenter is not null);
        // The returned subscription is what OnStop disposes.
        return framePresenter!.OnFragmentRemoved.Subscribe(OnFragmentRemoved);
    }
    
    private IDisposable SubscribeToButtonPropertyChangedEvents(OnboardingButton buttonViewModel, Android.Widget.Button uiControl)
    {
        // NOTE. We need to subscribe to events on buttons.
        // Each button is processed with a Presentation event, so we need to manage elements being added/removed to the backstack.
        // Managing the lifetime of buttons directly with backstack added/removed events introduces a risk of exceptions
        // when we try to look up ViewModels which are not known, or have been disposed.
        //
        // Therefore, we subscribe/unsubscribe to events on a per-fragment display basis.
        return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                handler => buttonViewModel.PropertyChanged += handler,
                handler => buttonViewModel.PropertyChanged -= handler)
            .Subscribe(_ => OnButtonChanged(uiControl, buttonViewModel));
    }

    /// <summary>
    /// The request must be an MvxViewModelInstanceRequest; any other type makes the null-forgiving
    /// cast yield null and reading ViewModelInstance throws. Welcome and finished steps map to
    /// themselves, the privacy, login and associate-products steps map to their own InnerViewModel,
    /// and any other type falls back to the outer step's inner view model. The second value is what
    /// gets registered and shown as the fragment.
    /// </summary>
    private static (IOnboardingViewModel iOnboardingVm, IBravarexViewModel iInnerVm) GetViewModelsFromRequest(IShowRequest request)
    {
        var onboardingVm = (request.ViewModelRequest as MvvmCross.ViewModels.MvxViewModelInstanceRequest)!.ViewModelInstance as IOnboardingViewModel;
        var innerOnboardingVm = onboardingVm?.InnerViewModel;

        IBravarexViewModel innerNested = innerOnboardingVm switch
        {
            IOnboardingWelcomeViewModel str => str,

            IOnboardingPrivacyOptionsViewModel ppo => ppo.InnerViewModel,

            IOnboardingLoginViewModel lin => lin.InnerViewModel,

            IOnboardingAssociateProductsViewModel aep => aep.InnerViewModel,

            IOnboardingFinishedViewModel fin => fin,

            _ => innerOnboardingVm!
        };

        return (onboardingVm!, innerNested);
    }
}
