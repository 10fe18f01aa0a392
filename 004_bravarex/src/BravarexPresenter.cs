namespace bravarex;

using AndroidX.Fragment.App;
using MvvmCross;
using MvvmCross.Exceptions;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using global::Core.Common.Notifications;
using bravarex.Core;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Presentation;
using bravarex.Core.ReviewPrompt;
using bravarex.Core.ViewModels;
using bravarex.Language;
using bravarex.Navigation;
using bravarex.ViewUtil;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;
using Android.OS;
using bravarex.Onboarding;

/// <summary>
/// Android view presenter that also serves as the app's navigation manager, review prompt presenter
/// and notification relay, so one instance answers all of these roles.
/// </summary>
public class BravarexPresenter
    : MvxAndroidViewPresenter
    , IBravarexPresenter
    , IBravarexAndroidPresenter
    , INotificationPresenter
    , INavigationManager
    , IReviewPromptPresenter
{
    // Set this to true to enable the Onboarding process on Android.
    const bool kOnboardingEnabled = false;

    /// <summary>
    /// Resolved lazily because the log service may not yet be registered with the container when
    /// the presenter is constructed.
    /// </summary>
    readonly Lazy<ILog> log;

    private FragmentManager? _fragmentManager;

    public BravarexPresenter(IEnumerable<Assembly> androidViewAssemblies)
        : base(androidViewAssemblies)
    {
        this.log = new(() => Mvx.IoCProvider!.Resolve<ILog>());

        // Registered from the constructor, so these interfaces resolve to this instance as soon as
        // the presenter exists.
        Mvx.IoCProvider!.RegisterSingleton(this as IBravarexAndroidPresenter);
        Mvx.IoCProvider!.RegisterSingleton<IReviewPromptPresenter>(this);

        _fragmentManager = null;
        mainContentPresenter = null;
        mainContentSubscription = null;

        Mvx.IoCProvider!.RegisterSingleton<INavigationManager>(this);
    }

    /// <summary>
    /// Only the root BravarexViewModel goes through the standard MvvmCross path; any other request
    /// is logged and reported as not shown.
    /// </summary>
    public override Task<bool> Show(MvxViewModelRequest request)
    {
        if (request.ViewModelType == typeof(BravarexViewModel))
        {
            return base.Show(request);
        }

        log.Value
            .With(nameof(BravarexPresenter), "Show (Mvx)")
            .Write("Attempting to show a ViewModel on the standard presenter. You should be using the NavigationService in Bravarex.");

        return Task.FromResult(false);
    }

    public ITabbedFragmentPresenter? MainContentPresenter
    {
        get => mainContentPresenter;
        set => SetMainContentPresenter(value);
    }

    public INotificationPresenter? NotificationPresenter { get; set; }

    public FragmentManager? FragmentManager
    {
        get => _fragmentManager;
        set
        {
            // The setter rejects null, so the manager can be replaced but never cleared through
            // this property.
            Do.Assert(value is not null);
            _fragmentManager = value!;
        }
    }

    public OnboardingActivity? OnboardingActivity { get; set; }

    public IPresentationChange? PendingOnboardingChange { get; set; }

    public bool IsDialogOpen { get; private set; }

    /// <summary>
    /// Brings in a new app tab as seen in the iOS variety.
    /// 
    /// The <see cref="PeldevioDialogFragment.Presenter"/> is responsible for managing sub tabs.
    /// </summary>
    /// <param name="viewModelRequest"></param>
    /// <param name="tabKey"></param>
    /// <param name="suggestedAnimationHint"></param>
    public void ChangeAppTab(MvxViewModelRequest viewModelRequest, string tabKey, bool suggestedAnimationHint)
    {
        // The request and the animation hint are not used here; only the tab key matters, and
        // switching is always animated.
        Do.Assert(MainContentPresenter != null);

        // Throws KeyNotFoundException if the tab key has no index in the lookup.
        var tabIndex = TabHelpers.TabKeyToIndexLookup[tabKey];
        MainContentPresenter!.SwitchTab(tabIndex, animated: true);
    }

    /// <summary>
    /// For each tab, closes run before pushes, so a single change can replace the top of a tab's
    /// stack.
    /// </summary>
    public void ChangeTabPresentation(Dictionary<string, IPresentationChange> requests, bool hasFurtherChanges)
    {
        Do.Assert(MainContentPresenter != null, "Presenter was null");
        foreach(var (tabKey, request) in requests)
        {
            var tabIndex = TabHelpers.TabKeyToIndexLookup[tabKey];

            var closeCount = request.CloseRequests.Count;
            // Registers the shown view models before any fragment work, so their tags can be
            // resolved when fragments are pushed.
            var viewModelTags = PrepareViewModelsForPresentation(request.ShowRequests);

            bool isTabCurrent = tabIndex == MainContentPresenter.ActiveTabIndex;
            // New fragments only update visibility when their tab is the active one; pushes to
            // background tabs stay hidden.
            var isVisible = isTabCurrent;

            if(closeCount > 0)
            {
                // A false result means fewer fragments were present than requested; it is only
                // logged, and any pushes still go ahead.
                var isClosePoppingActiveFragment = MainContentPresenter.PopFragments(closeCount, tabIndex, animated: true);
                if(!isClosePoppingActiveFragment)
                {
                    var logPipe = log.Value.With(nameof(BravarexPresenter), nameof(ChangeTabPresentation));
                    logPipe.Write($"We have requested more closes than were present at the time... Some deets for ya:\n" +
                        $"\t-Tab Index: {tabIndex}, number to close: {closeCount}, currently visible: {isTabCurrent}");

                    logPipe.Write("We expecte to close:");
                    foreach(var req in request.CloseRequests)
                    {
                        logPipe.Write($"Entry: {req.CloseHint.Segment}, is Root? {req.CloseHint.IsRootSegment}");
                    }
                }
            }

            if(viewModelTags.Count > 0)
            {
                MainContentPresenter.PushFragments(viewModelTags, tabIndex, animated: isVisible);
            }
        }
    }

    /// <summary>
    /// Each dictionary key is a fragment tag naming one dialog, so separate keys drive separate
    /// dialogs.
    /// </summary>
    public void ChangeModalPresentation(Dictionary<string, IPresentationChange> requests, bool hasFurtherChanges)
    {
        foreach(var (dialogTag, request) in requests)
        {
            var closeCount = request.CloseRequests.Count;
            var viewModelTags = PrepareViewModelsForPresentation(request.ShowRequests);
            bool showOnClose = true; // In future we may wish to override this.

            #region Closes

            if(closeCount > 0) // Close requests
            {
                // Closes expect the dialog to exist already; the cast yields null if the tag names
                // some other fragment type.
                var fragment = FragmentManager!.FindFragmentByTag(dialogTag) as PeldevioDialogFragment;
                Do.Assert(fragment != null, "Existing Dialog '" + dialogTag + "' not found.");

                // Coming back down to the empty dialog...
                if(closeCount + 1 == fragment!.Presenter.BackstackCount)
                {
                    // Kill dialog directly...
                    fragment.Presenter.PopFragments(closeCount, false);
                    // Fails on null if the fragment has no dialog attached.
                    fragment.Dialog!.Cancel();
                    // IsDialogOpen is one flag shared by every dialog tag, so closing one dialog
                    // clears it even if another is still open.
                    IsDialogOpen = false;
                } else
                {
                    fragment.Presenter.PopFragments(closeCount, showOnClose);
                    fragment.UpdateDialogHeader();
                }
            }

            #endregion

            #region Opens

            if(viewModelTags.Count > 0) // Open more in queue
            {
                var isNewDialog = false;
                var existingDialog = FragmentManager!.FindFragmentByTag(dialogTag) as PeldevioDialogFragment;
                if(existingDialog is null)
                {
                    isNewDialog = true;
                    IsDialogOpen = true;

                    existingDialog = new PeldevioDialogFragment();
                    // ShowNow commits synchronously, so the new fragment's Presenter can take
                    // pushes on the next line.
                    existingDialog.ShowNow(FragmentManager, dialogTag);
                }

                // A freshly shown dialog does not update visibility on its first push.
                var updateVisibility = !isNewDialog && showOnClose;
                existingDialog.Presenter.PushFragments(viewModelTags, updateVisibility);
                existingDialog.UpdateDialogHeader();
            }

            #endregion
        }
    }

    public void ChangePopoverPresentation(Dictionary<string, IPresentationChange> requests, bool hasFurtherChanges)
    {
        // We no longer implement popovers on Android, which are uniquely brittle wrt their lifecycle.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Does nothing while kOnboardingEnabled is false; otherwise only the latest change is kept,
    /// replacing any earlier pending one.
    /// </summary>
    public void ChangeOnboardingPresentation(IPresentationChange requests, bool hasFurtherChanges)
    {
        // Quietly ignore until we want to support it
        if(kOnboardingEnabled)
        {
            // This is only called in a very specific case
            PendingOnboardingChange = requests;
        }
    }

    // This gets called _after_ all hierarchy changes have dispatched.
    // It's a chore, a little, to deal with it on every presentation change; best to do cleanup here.
    public void PresentationFinished() => PerformMemoryCleanup();

    public void Show(INotification notification)
    {
        Console.WriteLine("[Show] Notification: {0} {1} {2}", notification.Id, notification.Message, notification.Priority.ToString());
        NotificationPresenter?.Show(notification);
    }

    public void Update(INotification oldNotification, INotification newNotification)
    {
        NotificationPresenter?.Update(oldNotification, newNotification);
    }

    public void Dismiss(INotification notification)
    {
        Console.WriteLine("[Dismiss] Notification: {0} {1} {2}", notification.Id, notification.Message, notification.Priority.ToString());
        NotificationPresenter?.Dismiss(notification);
    }

    public void ShowCachedStartupNotifications()
    {
        NotificationPresenter?.ShowCachedStartupNotifications();
    }

    /// <summary>
    /// Kick start PeldevioDSM
    /// Intended usage is to call StartCore within Application CreateView to ensure all modules are
    /// initialised and open requests subscribed to, before any platform attempts to open any ViewModels.
    /// </summary>
    private bool hasStartedCore;
    /// <summary>
    /// Guarded so repeated calls start the MvvmCross app and the core only once; the flag is not
    /// thread safe.
    /// </summary>
    public void KickStartCore()
    {
        if(!hasStartedCore)
        {
            hasStartedCore = true;
            Mvx.IoCProvider!.Resolve<IMvxAppStart>().Start();
            Mvx.IoCProvider!.Resolve<IBravarex>().Start();
        }
    }

    /// <summary>
    /// Platforms can override this to implement an 'open app store review' flow with
    /// respect to how their platform works.
    ///
    /// Eg, iOS has a specific ratings flow that shouldn't
    /// be implemented this way.
    /// 
    /// This method gets called by the RK:Store behaviour 'ReviewPromptBehaviour'.
    /// </summary>
    public void RequestAppRating() { }

    /// <summary>
    /// Platforms can override this to implement a platform specific way of opening the
    /// Play Store review page to the LDSM review.
    /// This gets the user through the typical "Would you like to open the Play Store" flow.
    /// </summary>
    public void OpenAppStoreReview() { }

    #region Utility

    /// <summary>
    /// Builds the fragment through the base presenter's attribute lookup, then attaches the given
    /// view model instance instead of letting a new one be created.
    /// </summary>
    Fragment CreateFragmentFor(IMvxViewModel viewModel)
    {
        var request = new MvxViewModelInstanceRequest(viewModel);
        var pattr = GetPresentationAttribute(request);
        var frag = CreateFragment(CurrentFragmentManager, pattr, pattr.ViewType);
        var androidFragment = frag.ToFragment();

        frag.ViewModel = viewModel;
        return androidFragment;
    }

    private ITabbedFragmentPresenter? mainContentPresenter;
    private IDisposable? mainContentSubscription;

    /// <summary>
    /// Disposes the old subscription before swapping presenters, so removals from a replaced
    /// presenter no longer dispose view models.
    /// </summary>
    void SetMainContentPresenter(ITabbedFragmentPresenter? presenter)
    {
        mainContentSubscription?.Dispose();

        mainContentPresenter = presenter;
        if (mainContentPresenter is not null)
        {
            mainContentSubscription = mainContentPresenter.OnFragmentRemoved.Subscribe(OnFragmentRemoved);
        }
    }

    /// <summary>
    /// Disposes the view model whose registry key matches the removed fragment's tag; empty or
    /// unknown tags are ignored.
    /// </summary>
    private static void OnFragmentRemoved(string fragmentTag)
    {
        if (string.IsNullOrEmpty(fragmentTag))
        {
            return;
        }

        var vmRegistry = Mvx.IoCProvider!.Resolve<IViewModelRegistry>();
        if (vmRegistry.Contains(fragmentTag))
        {
            vmRegistry.RemoveAndDisposeViewModel(fragmentTag);
        }
    }

    /// <summary>
    /// Returns one tag per show request in the same order, and registers each view model under its
    /// tag unless one is already there.
    /// </summary>
    private static IReadOnlyList<string> PrepareViewModelsForPresentation(IReadOnlyList<IShowRequest> showRequests)
    {
        // Ensure these ViewModels live in the registry and are valid for presentation.
        List<string> viewModelTags = new(showRequests.Count);
        var reg = Mvx.IoCProvider!.Resolve<IViewModelRegistry>();

        foreach (var showRequest in showRequests)
        {
            // Every show request must carry a view model instance implementing IBravarexViewModel;
            // anything else fails here on null.
            var vm = (showRequest.ViewModelRequest as MvxViewModelInstanceRequest)!.ViewModelInstance as IBravarexViewModel;
            Do.Assert(vm != null);

            var key = FragmentFactory.FragmentTagFor(vm!);

            // If the key is already registered, the existing entry is kept and the new instance is
            // not added.
            if (!reg.Contains(key))
            {
                reg.AddViewModel(key, vm!);
            }

            viewModelTags.Add(key);
        }

        return viewModelTags;
    }

    /// <summary>
    /// Forces a full collection after each batch of presentation changes, which costs a pause on
    /// every navigation.
    /// </summary>
    private static void PerformMemoryCleanup()
    {
        // GC this, its really not going to hurt.
        GC.Collect();
    }

    #endregion
}
