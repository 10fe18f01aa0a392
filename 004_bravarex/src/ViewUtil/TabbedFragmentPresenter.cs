/*
 * Runs several fragment stacks, one per tab, in a single host container and FragmentManager. Only
 * the active tab's presenter is activated, so only its top fragment is attached. Calls that take
 * no tab index go to the active tab. Switching tabs detaches the old tab and attaches the new one
 * in one transaction, then reports the new index through OnActiveTabIndexChanged. Saved state is
 * the selected index plus each tab's own stack, all written into one Bundle.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using AndroidX.Fragment.App;
using ID = System.Int32;
using Org.Json;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Linq;
using IReadOnlyList = System.Collections.Generic.IReadOnlyList<string>;

namespace bravarex.ViewUtil
{
    internal class TabbedFragmentPresenter : ITabbedFragmentPresenter, IContainerFragmentPresenter, IDisposable
    {
        /// <summary>
        /// Push and PopToRoot calls given this index return without acting.
        /// </summary>
        private const int kNoActiveTab = -1;
        private const string kKeySelectedTab = "SELECTED_TAB";
        private readonly FragmentManager fragmentManager;
        private readonly Subject<int> observableActiveTabIndex;

        /// <summary>
        /// Not set in the constructor, so it starts at 0 until Init or a switch changes it.
        /// </summary>
        private int activeTabIndex;
        private readonly List<ContainerFragmentPresenter> tabs;

        public TabbedFragmentPresenter(string name, ID hostContainerId, IReadOnlyList<string> rootFragmentTags, 
            IViewModelRegistry viewModelRegistry, FragmentManager fragmentManager)
        {
            Name = name;
            HostContainerId = hostContainerId;
            this.fragmentManager = fragmentManager;
            observableActiveTabIndex = new Subject<int>();
            
            tabs = new List<ContainerFragmentPresenter>(rootFragmentTags.Count);
            for (int i = 0 ; i < rootFragmentTags.Count ; i++)
            {
                // The per-tab name keeps each tab's Bundle keys apart; tab 1 of "main" saves under
                // keys prefixed "main-1_".
                tabs.Add(new ContainerFragmentPresenter($"{name}-{i}",
                    hostContainerId, fragmentManager, viewModelRegistry, rootFragmentTags[i]));
                tabs[i].Deactivate(null);
            }

            // A single stream carries removed tags from all tabs, so subscribers need not track
            // tabs.
            OnFragmentRemoved = Observable.Merge(tabs.Select(x => x.OnFragmentRemoved));
        }

        public string Name { get; }
        
        public ID HostContainerId { get; }
        
        public IObservable<string> OnFragmentRemoved { get; }

        /// <summary>
        /// These members read the active tab only; the other tabs' stacks are reached through the
        /// index-taking overloads.
        /// </summary>
        public bool CanGoBack => tabs[activeTabIndex].CanGoBack;

        public int BackstackCount => tabs[activeTabIndex].BackstackCount;

        public Fragment? CurrentFragment => tabs[activeTabIndex].CurrentFragment;

        public IReadOnlyList<string> Backstack => tabs[activeTabIndex].Backstack;

        public void PushFragment(string fragmentTag, bool animated = true)
        {
            PushFragment(fragmentTag, activeTabIndex, animated: animated);
        }
        
        public void PushFragments(IReadOnlyList<string> fragmentTags, bool animated = true)
        {
            PushFragments(fragmentTags, activeTabIndex, animated: animated);
        }

        public bool PopFragment(bool animate = true)
        {
            return PopFragment(activeTabIndex, animated: animate);
        }

        public bool PopFragments(int depth, bool animate = true)
        {
            return PopFragments(depth, activeTabIndex, animated: animate);
        }
        
        public bool PopToRoot(bool animate = true)
        {
            return PopToRoot(activeTabIndex, animated: animate);
        }

        public ID ActiveTabIndex => activeTabIndex;
        
        public IObservable<int> OnActiveTabIndexChanged => observableActiveTabIndex;

        public void SwitchTab(ID tabIndex, bool animated = true)
        {
            SwitchTabInternal(tabIndex, animated);
        }

        public void PushFragment(string fragmentTag, ID tabIndex, bool animated = true)
        {
            if (tabIndex == kNoActiveTab)
            {
                return;
            }
            
            // A push to a background tab is never animated, because its fragments are not shown.
            bool animate = animated && tabIndex == activeTabIndex;
            tabs[tabIndex].PushFragment(fragmentTag, animate);
        }
        
        public void PushFragments(IReadOnlyList<string> fragmentTags, ID tabIndex, bool animated = true)
        {
            if (tabIndex == kNoActiveTab)
            {
                return;
            }
            
            bool animate = animated && tabIndex == activeTabIndex;
            tabs[tabIndex].PushFragments(fragmentTags, animate);
        }

        public bool PopFragment(ID tabIndex, bool animated = true)
        {
            return PopFragments(1, tabIndex, animated);
        }

        public bool PopFragments(int depth, ID tabIndex, bool animated = true)
        {
            // Animation is limited to the active tab here as well. The tab's own presenter also
            // skips animation while inactive.
            bool animate = animated && tabIndex == activeTabIndex;
            return tabs[tabIndex].PopFragments(depth, animate);
        }
        
        public bool PopToRoot(ID tabIndex, bool animated = true)
        {
            if (tabIndex == kNoActiveTab)
            {
                return false;
            }
            
            bool animate = animated && tabIndex == activeTabIndex;
            return tabs[tabIndex].PopToRoot(animate);
        }

        public void SwitchTabWithoutAnimation(ID index)
        {
            SwitchTabInternal(index, false);
        }

        private void SwitchTabInternal(int index, bool animated)
        {
            // switch tab
            if (ActiveTabIndex != index)
            {
                // Moving to a higher index slides in from the right and to a lower one from the
                // left; going from tab 0 to tab 2 uses SlideInFromRight.
                FragmentPresenterTransactionOptions options = 
                    index > ActiveTabIndex
                        ? FragmentPresenterTransactionOptions.SlideInFromRight()
                        : FragmentPresenterTransactionOptions.SlideInFromLeft();
                FragmentTransaction transaction = FragmentPresenterBase.CreateTransactionWithOptions(fragmentManager,
                    options,
                    animate: animated);
                
                // Deactivate and Activate share one transaction, so the old tab's fragment is
                // detached and the new one attached in one animated commit.
                tabs[ActiveTabIndex].Deactivate(transaction);
                activeTabIndex = index;
                tabs[ActiveTabIndex].Activate(transaction);
                FragmentPresenterBase.CommitTransaction(transaction);
                observableActiveTabIndex.OnNext(ActiveTabIndex);
            } 
            // no animation stuff needed, but need to reattach if reactivating other presenter
            else
            {
                // Selecting the tab that is already active still re-attaches its current fragment
                // and emits the index again.
                FragmentTransaction transaction = FragmentPresenterBase.CreateTransactionWithOptions(fragmentManager,
                    FragmentPresenterTransactionOptions.None(), false); 
                tabs[ActiveTabIndex].EnsureAttached(transaction);
                FragmentPresenterBase.CommitTransaction(transaction);
                observableActiveTabIndex.OnNext(ActiveTabIndex);
            }
        }
        
        private bool RestoreFromBundle(Bundle? savedState)
        {
            if (savedState == null)
            {
                return false;
            }

            try
            {
                // GetInt returns 0 when the key is absent. The index is stored before SwitchTab,
                // so the switch takes the same-index branch and changes no tabs.
                int selected = savedState.GetInt(Name + "_" + kKeySelectedTab);
                activeTabIndex = selected;
                SwitchTab(ActiveTabIndex, false);

                bool success = true;
                foreach (ContainerFragmentPresenter container in tabs)
                {
                    // &= does not short-circuit, so every tab is initialised; the result is true
                    // only if all tabs restored their stacks.
                    success &= container.Init(savedState);
                }
                
                // A null transaction only sets the activation flag; no fragment is attached here.
                tabs[activeTabIndex].Activate(null);

                return success;
            }
            catch { }

            return false;
        }

        public bool Init(Bundle? savedState)
        {
            bool success = RestoreFromBundle(savedState);
            if (!success)
            {
                // Each tab is reset to its root fragment. Tabs are still inactive at this point,
                // so their roots are added detached.
                foreach (ContainerFragmentPresenter container in tabs)
                {
                    container.Init(null);
                }

                activeTabIndex = 0;
                SwitchTab(activeTabIndex, animated: false);
                
                FragmentTransaction transaction = FragmentPresenterBase.CreateTransactionWithOptions(fragmentManager,
                    FragmentPresenterTransactionOptions.None(), false);
                // Activating tab 0 attaches its root fragment. CommitNow runs the transaction at
                // once rather than scheduling it.
                tabs[activeTabIndex].Activate(transaction);
                transaction.CommitNow();
            }
            
            return success;
        }
        
        public void SaveInstanceState(Bundle? outState)
        {
            if (outState == null)
            {
                return;
            }
            
            // Tabs then write their own keys into the same Bundle under their per-tab names.
            outState.PutInt(Name + "_" + kKeySelectedTab, ActiveTabIndex);
            foreach (ContainerFragmentPresenter container in tabs)
            {
                container.SaveInstanceState(outState);
            }
        }

        public void Deactivate()
        {
            foreach (ContainerFragmentPresenter fragmentStack in tabs)
            {
                // With a null transaction only each tab's flag is cleared; attached fragments stay
                // attached until a later transaction detaches them.
                fragmentStack.Deactivate(null);
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var container in tabs)
                {
                    // Each tab's disposal ends its removed-tag subject, which also ends the merged
                    // OnFragmentRemoved stream.
                    container.Dispose();
                }
                tabs.Clear();
                observableActiveTabIndex.Dispose();
            }
        }
    }
}
