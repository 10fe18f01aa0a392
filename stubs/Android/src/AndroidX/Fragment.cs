// Stand-in of AndroidX.Fragment.App (and AndroidX.AppCompat.App's activity): fragments, their manager and transactions, run through the fragment lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        // Lifecycle steps: 0 none, 1 created, 2 view created, 3 started, 4 resumed.
        internal int State;
        internal int ContainerId;
        internal ViewGroup LayoutFrame;
        internal bool Removed;
        private FragmentManager iChildren;
        private Dictionary<int, object> iViewState;

        public string Tag { get; internal set; }
        public int Id => ContainerId;
        public FragmentManager ParentFragmentManager { get; internal set; }
        /// <summary>
        /// Made on first use even before the fragment is attached, whereas AndroidX throws
        /// IllegalStateException for a fragment not yet attached.
        /// </summary>
        public FragmentManager ChildFragmentManager => iChildren ??= new FragmentManager(this);
        public Context Context => ParentFragmentManager?.HostContext;
        public FragmentActivity Activity => Context as FragmentActivity;
        /// <summary>
        /// Falls back to the application's resources when the fragment has no context, whereas
        /// AndroidX's getResources throws IllegalStateException for a fragment not attached to one.
        /// </summary>
        public Android.Content.Res.Resources Resources => (Context ?? Application.Context).Resources;
        public LayoutInflater LayoutInflater => LayoutInflater.FromContext(Context).With(ChildFragmentManager);
        public View View { get; private set; }
        public bool IsAdded => ParentFragmentManager != null && !Removed;
        public bool IsDetached { get; internal set; }

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        // No other app answers on the stand-in device: the request comes back cancelled.
        public void StartActivityForResult(Intent intent, int requestCode)
            => MainThread.Post(() => OnActivityResult(requestCode, Result.Canceled, null));

        internal virtual ViewGroup FindContainer()
            => LayoutFrame ?? (ContainerId == 0 ? null : ParentFragmentManager.FindContainerView(ContainerId));

        internal void MoveTo(int aTarget)
        {
            if (State < 1 && aTarget >= 1)
            {
                OnAttach(Context);
                // Saved state never reaches the fragment here: OnCreate, OnCreateView and
                // OnViewCreated always get a null bundle.
                OnCreate(null);
                State = 1;
            }
            if (State < 2 && aTarget >= 2)
            {
                var container = FindContainer();
                View = OnCreateView(LayoutInflater, container, null);
                if (View != null)
                {
                    AttachView(container, View);
                    OnViewCreated(View, null);
                    if (iViewState != null) Walk(View, v => { if (iViewState.TryGetValue(v.Id, out var state)) v.RestoreState(state); });
                }
                State = 2;
                iChildren?.DispatchState(2);
            }
            if (State < 3 && aTarget >= 3)
            {
                OnStart();
                State = 3;
                iChildren?.DispatchState(3);
            }
            if (State < 4 && aTarget >= 4)
            {
                OnResume();
                State = 4;
                iChildren?.DispatchState(4);
            }
            if (State > 3 && aTarget <= 3)
            {
                iChildren?.DispatchState(3);
                OnPause();
                State = 3;
            }
            if (State > 2 && aTarget <= 2)
            {
                iChildren?.DispatchState(2);
                OnStop();
                State = 2;
            }
            if (State > 1 && aTarget <= 1)
            {
                iChildren?.DispatchState(1);
                // As Android does, the states of the views are kept by their ids until the view is made again.
                iViewState = new Dictionary<int, object>();
                Walk(View, v => { if (v.Id != View.NoId && v.SaveState() is object state) iViewState[v.Id] = state; });
                OnDestroyView();
                DetachView(View);
                View = null;
                State = 1;
            }
            if (State > 0 && aTarget <= 0)
            {
                iChildren?.DispatchState(0);
                OnDestroy();
                OnDetach();
                State = 0;
            }
        }

        // A view and every view below it.
        private static void Walk(View aView, Action<View> aVisit)
        {
            if (aView == null) return;
            aVisit(aView);
            if (aView is ViewGroup group) for (var i = 0; i < group.ChildCount; i++) Walk(group.GetChildAt(i), aVisit);
        }

        internal virtual void AttachView(ViewGroup aContainer, View aView) => aContainer?.AddView(aView);

        internal virtual void DetachView(View aView) => (aView?.Parent as ViewGroup)?.RemoveView(aView);
    }

    public class DialogFragment : Fragment
    {
        public const int StyleNormal = 0;

        public Dialog Dialog { get; private set; }

        /// <summary>
        /// Ignored in this stub, whereas AndroidX keeps the style and theme for the dialog it
        /// makes.
        /// </summary>
        public void SetStyle(int style, int theme) { }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Context);

        public void ShowNow(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).CommitNow();

        public void Dismiss() => ParentFragmentManager?.BeginTransaction().Remove(this).Commit();

        internal override ViewGroup FindContainer() => null;

        internal override void AttachView(ViewGroup aContainer, View aView)
        {
            Dialog = OnCreateDialog(null);
            Dialog.Dismissed += () => { if (IsAdded) Dismiss(); };
            var window = new FrameLayout(Context);
            window.AddView(aView);
            window.DispatchAttachedToWindow();
            Dialog.Show();
        }

        internal override void DetachView(View aView)
        {
            (aView?.Parent as ViewGroup)?.DispatchDetachedFromWindow();
            base.DetachView(aView);
            Dialog?.Dismiss();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> iFragments = new List<Fragment>();
        private readonly List<FragmentTransaction> iPending = new List<FragmentTransaction>();
        private readonly FragmentActivity iActivity;
        private readonly Fragment iParent;
        private int iState;

        internal FragmentManager(FragmentActivity aActivity) { iActivity = aActivity; }
        internal FragmentManager(Fragment aParent) { iParent = aParent; iState = aParent.State; }

        internal Context HostContext => iActivity ?? iParent.Context;

        internal IList<Fragment> Fragments => iFragments.ToList();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => iFragments.LastOrDefault(f => f.ContainerId == id);

        public Fragment FindFragmentByTag(string tag) => tag == null ? null : iFragments.LastOrDefault(f => f.Tag == tag);

        internal ViewGroup FindContainerView(int aId)
            => (iActivity != null ? iActivity.FindViewById(aId) : iParent.View?.FindViewById(aId)) as ViewGroup;

        // A <fragment> element of a layout: the fragment joins at once and, as AndroidX does, gets its view during the
        // inflation, into the element's frame; when its host's view is made again, the element gets the fragment it made before.
        internal void AddFromLayout(Type aType, ViewGroup aFrame)
        {
            var fragment = iFragments.FirstOrDefault(f => f.LayoutFrame != null && f.ContainerId == aFrame.Id && f.View == null && f.GetType() == aType)
                           ?? (Fragment)Activator.CreateInstance(aType);
            fragment.ContainerId = aFrame.Id;
            fragment.LayoutFrame = aFrame;
            Add(fragment);
            fragment.MoveTo(Math.Max(Target(fragment), 2));
        }

        internal void Add(Fragment aFragment)
        {
            if (iFragments.Contains(aFragment)) return;
            aFragment.ParentFragmentManager = this;
            aFragment.Removed = false;
            iFragments.Add(aFragment);
        }

        internal void Remove(Fragment aFragment)
        {
            if (!iFragments.Remove(aFragment)) return;
            aFragment.Removed = true;
            aFragment.MoveTo(0);
            aFragment.ParentFragmentManager = null;
        }

        internal int HostState => iState;

        internal int Target(Fragment aFragment) => aFragment.Removed ? 0 : aFragment.IsDetached ? Math.Min(iState, 1) : iState;

        // As AndroidX does, a host's move to another state runs the transactions committed meanwhile once its fragments have moved.
        internal void DispatchState(int aState)
        {
            MoveFragments(aState);
            ExecPendingActions();
        }

        // A fragment of a layout keeps its view until the host goes down.
        internal void MoveFragments(int aState)
        {
            var falling = aState < iState;
            iState = aState;
            foreach (var fragment in iFragments.ToList()) fragment.MoveTo(fragment.LayoutFrame != null && !falling ? Math.Max(Target(fragment), fragment.State) : Target(fragment));
        }

        // A commit waits for the main thread, or for an earlier move of the host (an activity's start, say), which runs it,
        // with the others committed before it, in order.
        internal void Enqueue(FragmentTransaction aTransaction)
        {
            iPending.Add(aTransaction);
            if (iPending.Count == 1) MainThread.Post(ExecPendingActions);
        }

        private void ExecPendingActions()
        {
            while (iPending.Count > 0)
            {
                var transaction = iPending[0];
                iPending.RemoveAt(0);
                transaction.Execute();
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager iManager;
        private readonly List<Action> iOps = new List<Action>();
        private bool iCommitted;

        internal FragmentTransaction(FragmentManager aManager) { iManager = aManager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            // As AndroidX does, the tag is set at once, and a fragment added again without a tag (a replace) keeps its tag.
            if (tag != null) fragment.Tag = tag;
            return Op(() =>
            {
                fragment.ContainerId = containerViewId;
                iManager.Add(fragment);
            });
        }

        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op(() =>
        {
            foreach (var old in iManager.Fragments.Where(f => f.ContainerId == containerViewId && f != fragment)) iManager.Remove(old);
        }).Add(containerViewId, fragment, tag);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Remove(Fragment fragment) => Op(() => iManager.Remove(fragment));
        public FragmentTransaction Detach(Fragment fragment) => Op(() => fragment.IsDetached = true);
        public FragmentTransaction Attach(Fragment fragment) => Op(() => fragment.IsDetached = false);
        /// <summary>
        /// Ignored in this stub, since nothing is animated, whereas AndroidX plays these animations
        /// as fragments enter and exit.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

        // Commit leaves the transaction to its manager, which runs it later on the main thread (FindFragmentByTag doesn't see
        // its fragments till then); CommitNow runs it here, and no other.
        public int Commit()
        {
            Committed();
            iManager.Enqueue(this);
            // Always 0 in this stub, whereas AndroidX returns a back-stack entry id only after
            // AddToBackStack and a negative number otherwise.
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();

        public void CommitNow()
        {
            Committed();
            Execute();
        }

        private void Committed()
        {
            if (iCommitted) throw new Java.Lang.IllegalStateException("commit already called");
            iCommitted = true;
        }

        internal void Execute()
        {
            foreach (var op in iOps) op();
            iManager.MoveFragments(iManager.HostState);
        }

        private FragmentTransaction Op(Action aOp)
        {
            iOps.Add(aOp);
            return this;
        }
    }

    public class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        private FragmentManager iFragments;

        public FragmentManager SupportFragmentManager => iFragments ??= new FragmentManager(this);

        internal override void PerformCreate(Bundle aState)
        {
            base.PerformCreate(aState);
            SupportFragmentManager.DispatchState(2);
        }

        internal override void PerformStart()
        {
            base.PerformStart();
            SupportFragmentManager.DispatchState(3);
        }

        internal override void PerformResume()
        {
            base.PerformResume();
            SupportFragmentManager.DispatchState(4);
        }

        internal override void PerformPause()
        {
            SupportFragmentManager.DispatchState(3);
            base.PerformPause();
        }

        internal override void PerformStop()
        {
            SupportFragmentManager.DispatchState(2);
            base.PerformStop();
        }

        internal override void PerformDestroy()
        {
            SupportFragmentManager.DispatchState(0);
            base.PerformDestroy();
        }
    }

    public class FragmentContainerView : FrameLayout
    {
        public FragmentContainerView(Context context) : base(context) { }
        public FragmentContainerView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.Activity
{
    public class ComponentActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }
}
