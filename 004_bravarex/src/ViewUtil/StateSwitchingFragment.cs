/*
 * Fragment base that shows one child fragment per TState value inside a container it creates, and
 * swaps children with MoveToState. Each child is tagged "{Tag}-{state}" so it can be found and
 * reattached instead of rebuilt. The container's view id is saved under "{Tag}_HOST_ID" so that
 * restored children land in a container with the same id. OnStop detaches the current child and
 * clears its view model; OnStart reattaches it and restores the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;

namespace bravarex.ViewUtil
{

    abstract class StateSwitchingFragment<TState, TViewModel> : BaseFragment<TViewModel>
        where TState : Enum
        where TViewModel : INotifyPropertyChanged
    {
        #region Fields

        private const int kUnassignedHostId = -1;
        private const string kHostIdKeyValue = "HOST_ID";

        /// <summary>
        /// Built on the first OnCreateView from the fragment's Tag: a tag of "Browse" gives
        /// "Browse_HOST_ID".
        /// </summary>
        private string hostIdKey;

        #endregion

        #region Properties

        /// <summary>
        /// Once assigned, the id is kept, so later OnCreateView calls on this instance reuse it.
        /// </summary>
        protected int ContainerId { get; set; } = kUnassignedHostId;

        protected TState CurrentState { get { return currentState; } }

        /// <summary>
        /// Holds the enum's default value until the first MoveToState, which is why MoveToState
        /// also checks for a current fragment tag.
        /// </summary>
        private TState currentState;

        /// <summary>
        /// Null until the first MoveToState. OnStart and OnStop use it to find the active child.
        /// </summary>
        private string currentFragmentTag;

        #endregion

        #region Base class implementation

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if(string.IsNullOrEmpty(hostIdKey))
            {
                hostIdKey = Tag + "_" + kHostIdKeyValue;
            }

            var root = new FragmentContainerView(this.Context);

            if (ContainerId == kUnassignedHostId)
            {
                // A null bundle counts as having no saved id.
                bool hasSavedContainer = savedInstanceState?.ContainsKey(hostIdKey) == true;
                // A restored id is reused so that restored children find their container;
                // otherwise a fresh id is generated.
                ContainerId = hasSavedContainer ? savedInstanceState.GetInt(hostIdKey) : View.GenerateViewId();

                // If we don't have a saved tag Id it means we have been removed from the view hierachy without being retained
                // by the fragment manager inorder to make the most of our resources. We need to tidy up any child fragments.
                // These may currently still be active (if we were removed not as a result of OnSaveInstanceState ) and will need detaching.
                // They may also already be detached with activity manager if we were retained (if we were removed as a result of OnSaveInstanceState ).
                // In which case they should already be disposed.
                if(!hasSavedContainer)
                {
                    var childFragments = new List<AndroidX.Fragment.App.Fragment>();
                    foreach(TState state in Enum.GetValues(typeof(TState)))
                    {
                        string tag = CreateFragmentTagForState(state);
                        var fragment = ChildFragmentManager.FindFragmentByTag(tag);
                        if(fragment != null)
                        {
                            childFragments.Add(fragment);
                        }
                    }

                    if(childFragments.Count > 0)
                    {
                        var transaction = ChildFragmentManager.BeginTransaction();
                        foreach(var childFragment in childFragments)
                        {
                            transaction.Remove(childFragment);
                        }
                        // CommitNow removes the children synchronously, so they are out of the
                        // manager before they are disposed.
                        transaction.CommitNow();

                        foreach(var childFragment in childFragments)
                        {
                            childFragment.Dispose();
                        }
                    }
                }
            }
            root.Id = ContainerId;

            return root;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            if (outState == null)
            {
                return;
            }

            // The id is saved only once assigned; without it, a restore falls back to a freshly
            // generated id.
            if (ContainerId != kUnassignedHostId)
            {
                outState.PutInt(hostIdKey, ContainerId);
            }
            base.OnSaveInstanceState(outState);
        }

        #region Lifestyle Events

        public override void OnStart()
        {
            base.OnStart();

            // Only a child that OnStop detached is reattached; a child that is still attached is
            // left alone.
            if (!string.IsNullOrEmpty(currentFragmentTag))
            {
                var fragment = ChildFragmentManager.FindFragmentByTag(currentFragmentTag);
                if (fragment != null && fragment.IsDetached)
                {
                    // Only children deriving from BaseFragment<TViewModel> get the view model back
                    // here. This path does not go through SetViewModelForState.
                    if (fragment is BaseFragment<TViewModel> fragmentWithViewModel)
                    {
                        fragmentWithViewModel.ViewModel = ViewModel;
                    }
                    ChildFragmentManager.BeginTransaction().Attach(fragment).Commit();
                }
            }
        }

        public override void OnStop()
        {
            if (!string.IsNullOrEmpty(currentFragmentTag))
            {
                var fragment = ChildFragmentManager.FindFragmentByTag(currentFragmentTag);
                if (fragment != null)
                {
                    SetViewModelOnFragment(fragment, default(TViewModel));
                    // CommitAllowingStateLoss lets the detach go through even if the activity
                    // state has already been saved.
                    ChildFragmentManager.BeginTransaction().Detach(fragment).CommitAllowingStateLoss();
                }
            }

            base.OnStop();
        }

        #endregion

        #endregion

        protected void MoveToState(TState newState)
        {
            if(!IsAdded)
            {
                throw new InvalidOperationException("DETACHED INSTANCE. LIKELY CAUSED BY A DANGLING PROPERTY CHANGED WATCHER SOMEWHERE???");
            }
            
            bool stateHasChanged = currentState.CompareTo(newState) != 0;
            bool hasCurrentFragment = !string.IsNullOrEmpty(currentFragmentTag);
            // The very first call builds a child even for the default state, because no tag exists
            // yet. Later calls for the current state do nothing.
            if(!stateHasChanged && hasCurrentFragment)
            {
                // No state change and fragment exists, noop.
                return;
            }

            string newFragmentTag = CreateFragmentTagForState(newState);

            FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();
            transaction.SetCustomAnimations(Resource.Animation.enter_from_right, Resource.Animation.exit_to_left);

            if (!string.IsNullOrEmpty(currentFragmentTag))
            {
                // Detach the current fragment.
                var fragment = ChildFragmentManager.FindFragmentByTag(currentFragmentTag);
                if (fragment != null)
                {
                    // The outgoing child loses its view model before it is detached, as in OnStop.
                    SetViewModelOnFragment(fragment, default(TViewModel));
                    transaction.Detach(fragment);
                }
            }

            // State and tag are updated before the commit, which runs later. OnStart, OnStop and
            // the next MoveToState therefore already see the new state.
            currentState = newState;
            currentFragmentTag = newFragmentTag;

            var newFragment = ChildFragmentManager.FindFragmentByTag(newFragmentTag);
            if(newFragment == null)
            {
                // Create and Add the new fragment.
                var fragment = CreateFragmentFor(newState);
                SetViewModelForState(newState, fragment, ViewModel);
                // Adding the child under its tag lets a later switch back to this state reattach
                // it instead of creating a new one.
                transaction.Add(ContainerId, fragment, newFragmentTag);
            }
            else
            {
                // Reattach Fragment.
                SetViewModelForState(newState, newFragment, ViewModel);
                transaction.Attach(newFragment);
                transaction.Replace(ContainerId, newFragment);
            }

            transaction.Commit();
        }

        protected abstract AndroidX.Fragment.App.Fragment CreateFragmentFor(TState state);

        /// <summary>
        /// Override to give a state's child a different view model. The default assigns the host's
        /// own view model when the child's type matches.
        /// </summary>
        protected virtual void SetViewModelForState(TState state, AndroidX.Fragment.App.Fragment  fragment, TViewModel viewModel)
        {
            SetViewModelOnFragment(fragment, viewModel);
        }

        #region Static methods

        private string CreateFragmentTagForState(TState state)
        {
            // A fragment tagged "Browse" in state Albums gives "Browse-Albums".
            return $"{Tag}-{state}";
        }

        /// <summary>
        /// Fragments that are not BaseFragment&lt;TFragmentViewModel&gt; are left untouched, so
        /// passing a null view model clears only matching children.
        /// </summary>
        protected static void SetViewModelOnFragment<TFragmentViewModel>(AndroidX.Fragment.App.Fragment fragment, TFragmentViewModel viewModel) where TFragmentViewModel : INotifyPropertyChanged
        {
            if(fragment is BaseFragment<TFragmentViewModel> fragmentWithViewModel)
            {
                fragmentWithViewModel.ViewModel = viewModel;
            }
        }
        #endregion
    }
}
