/*
 * Keeps a stack of fragment tags for one container view and keeps the fragment for the top tag
 * shown while the presenter is active. A push detaches the current fragment and adds or attaches
 * the new top. A pop removes the popped fragments and re-attaches the one below. Activation is a
 * flag: while it is off, fragments are added detached so nothing shows. The stack and current tag
 * are written to and read back from a Bundle under keys prefixed by Name, and popped or cleared
 * tags are announced through OnFragmentRemoved after their transaction is committed.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using AndroidX.Fragment.App;
using IReadOnlyList = System.Collections.Generic.IReadOnlyList<string>;
using System.Reactive.Subjects;
using CyreTro.Os.App;
using Org.Json;
using System.Linq;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace bravarex.ViewUtil
{
    internal abstract class FragmentPresenterBase : IDisposable
    {
        /// <summary>
        /// Each saved key is prefixed with Name and "_", so several presenters can share one
        /// Bundle.
        /// </summary>
        private const string kKeyStacks = "STACKS";
        private const string kKeyCurrentFragment = "CURRENT_FRAG_TAG";

        private readonly string rootFragmentTag;
        private readonly Stack<string> backstack;
        private readonly FragmentManager fragmentManager;
        private readonly IViewModelRegistry viewModelRegistry;
        private readonly Subject<string> observableOnFragmentRemoved;
        /// <summary>
        /// Cached top fragment. GetCurrentFragment re-resolves it from the top tag when it is
        /// detached or no longer added.
        /// </summary>
        private Fragment? currentFragment;
        
        public FragmentPresenterBase(string name, int hostContainerId, FragmentManager fragmentManager, IViewModelRegistry viewModelRegistry, string rootFragmentTag)
        {
            Name = name;
            HostContainerId = hostContainerId;
            this.fragmentManager = fragmentManager;
            this.viewModelRegistry = viewModelRegistry;
            
            this.rootFragmentTag = rootFragmentTag;
            backstack = new Stack<string>();
            observableOnFragmentRemoved = new Subject<string>();
            IsActivated = false;
        }

        public string Name { get; }

        public int HostContainerId { get; }

        public Fragment? CurrentFragment => GetCurrentFragment(null);

        /// <summary>
        /// The bottom (root) entry can never be popped, so going back needs at least two entries.
        /// </summary>
        public bool CanGoBack => backstack.Count > 1;

        public int BackstackCount => backstack.Count;

        /// <summary>
        /// Copies the stack into a list in pop order, top first; for pushes root, A, B the list is
        /// [B, A, root].
        /// </summary>
        public IReadOnlyList<string> Backstack => new List<string>(backstack);

        public IObservable<string> OnFragmentRemoved => observableOnFragmentRemoved;

        public bool IsActivated { get; private set; }

        /// <summary>
        /// Only the first call after inactivity does anything. With a null transaction only the
        /// flag changes, and the fragment is attached by a later EnsureAttached, push or pop that
        /// carries a transaction.
        /// </summary>
        public void Activate(FragmentTransaction? transaction)
        {
            if (!IsActivated)
            {
                IsActivated = true;
                
                if (transaction != null)
                {
                    EnsureAttached(transaction);
                }
            }
        }

        /// <summary>
        /// Detaches the current fragment inside the caller's transaction, so a tab switch can hide
        /// one presenter and show another in one commit.
        /// </summary>
        public void Deactivate(FragmentTransaction? transaction)
        {
            if (IsActivated)
            {
                IsActivated = false;

                if (transaction != null)
                {
                    Fragment? fragment = GetCurrentFragment(transaction);
                    // An already detached fragment is left alone rather than detached twice.
                    if (fragment != null && !fragment.IsDetached)
                    {
                        transaction.Detach(fragment);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while inactive, so it is safe to call on every tab switch.
        /// </summary>
        public void EnsureAttached(FragmentTransaction transaction)
        {
            if (IsActivated)
            {
                Fragment? fragment = GetCurrentFragment(transaction);
                if (fragment != null)
                {
                    transaction.Attach(fragment);
                }
            }
        }

        /// <summary>
        /// Falls back to a fresh stack holding only the root tag whenever the Bundle is absent or
        /// cannot be read.
        /// </summary>
        public virtual bool Init(Bundle? savedState)
        {
            // could reasonably fail if savedState tags are not know by ViewModelRegistry
            bool success = RestoreFromBundle(savedState);
            if (!success)
            {
                // Must run before backstack.Clear(), because it reads the stack to find which
                // fragments to remove.
                ClearExistingFragments();
                
                backstack.Clear();
                FragmentTransaction transaction = CreateTransactionWithOptions(fragmentManager,
                    FragmentPresenterTransactionOptions.None(),
                    animate: false);
                // While inactive, the root fragment is added detached in this same transaction and
                // only attached when the presenter is activated.
                Fragment? rootFragment = GetOrCreateFragment(rootFragmentTag, transaction);
                backstack.Push(rootFragmentTag);
                
                if (IsActivated)
                {
                    currentFragment = rootFragment;
                    transaction.Attach(rootFragment);
                }
                
                CommitTransaction(transaction);
            }
            
            return success;
        }
        
        public void PushFragment(string fragmentTag, bool animate = true)
        {
            PushFragments(new [] { fragmentTag }, animate);
        }

        /// <summary>
        /// Every tag is pushed onto the stack, but only the last gets a fragment. For [X, Y, Z]
        /// only Z is created now; X and Y are built later by GetOrCreateFragment when a pop exposes
        /// them.
        /// </summary>
        public void PushFragments(IReadOnlyList<string> fragmentTags, bool animate = true)
        {
            if (fragmentTags == null || fragmentTags.Count == 0)
            {
                return;
            }

            // Animation is skipped while inactive, since a hidden presenter has nothing to
            // animate.
            bool shouldAnimate = IsActivated && animate;
            FragmentTransaction transaction = CreateTransactionWithOptions(fragmentManager,
                FragmentPresenterTransactionOptions.SlideInFromRight(), 
                shouldAnimate);
            
            // The outgoing fragment is only detached, not removed, so it can be re-attached when
            // popped back to.
            RemoveCurrentFragment(transaction);

            int lastIndex = fragmentTags.Count - 1;
            for (int i = 0 ; i < fragmentTags.Count ; i++)
            {
                bool isFinalFragment = i == lastIndex;
                
                string fragmentTag = fragmentTags[i];
                backstack.Push(fragmentTag);

                if (isFinalFragment)
                {
                    Fragment newFragment = GetOrCreateFragment(fragmentTag, transaction);
                    currentFragment = newFragment;

                    if (IsActivated)
                    {
                        transaction.Attach(newFragment);
                    }
                }
            }

            CommitTransaction(transaction);
        }
            
        public bool PopFragment(bool animate = true)
        {
            return PopFragments(1, animate);
        }
        
        /// <summary>
        /// Passing the whole count is clamped below to Count - 1, which leaves only the root.
        /// </summary>
        public bool PopToRoot(bool animate = true)
        {
            return PopFragments(backstack.Count, animate);
        }

        public bool TryPopFragments(int depth, bool animate = true)
        {
            return PopFragments(depth, animate);
        }
        
        /// <summary>
        /// Returns true only when exactly the requested depth was popped. With 4 entries, depth 2
        /// pops 2 and returns true; depth 5 is clamped to 3 and returns false.
        /// </summary>
        public bool PopFragments(int depth, bool animate = true)
        {
            // i.e. popping more fragments than there is in the stack..
            int tagsToRemove = depth;
            int maxAllowedPop = backstack.Count - 1;
            if (depth >= maxAllowedPop)
            {
                tagsToRemove = maxAllowedPop;
            }
            
            bool animateThisChange = IsActivated && animate;

            FragmentTransaction transaction = CreateTransactionWithOptions(fragmentManager,
                FragmentPresenterTransactionOptions.SlideInFromLeft(), animateThisChange);
            
            // Tags are collected top first so listeners hear about them in pop order.
            List<string> tagsRemoved = new List<string>(tagsToRemove);
            for (int i = 0 ; i < tagsToRemove ; i++)
            {
                tagsRemoved.Add(backstack.Pop());
            }

            // Popped fragments are removed from the FragmentManager, not just detached, so they
            // are destroyed.
            TryClearFragmentInstances(tagsRemoved, transaction);

            Fragment? newFragment = AddPreviousFragment(transaction);
            
            CommitTransaction(transaction);

            // Set after the commit, so listeners notified below see the new top as
            // CurrentFragment.
            currentFragment = newFragment;

            foreach (string tagRemoved in tagsRemoved)
            {
                observableOnFragmentRemoved.OnNext(tagRemoved);
            }
            
            return tagsToRemove == depth;
        }

        /// <summary>
        /// The new top may have been detached by an earlier push, or never created if it was an
        /// intermediate tag of PushFragments; both cases go through GetOrCreateFragment.
        /// </summary>
        private Fragment? AddPreviousFragment(FragmentTransaction transaction)
        {
            Do.Assert(BackstackCount > 0, "Requires at least something in the backstack");
            
            string previousFragmentTag = backstack.Peek();
            Fragment? previousFragment = GetOrCreateFragment(previousFragmentTag, transaction);
            if (IsActivated)
            {
                transaction.Attach(previousFragment);
            }

            return previousFragment;
        }

        private void RemoveCurrentFragment(FragmentTransaction transaction)
        {
            Fragment? currentFragment = GetCurrentFragment(null);
            if (currentFragment != null)
            {
                transaction.Detach(currentFragment);
            }
        }

        /// <summary>
        /// Finds the fragment by tag and creates it only when a transaction is given. With a null
        /// transaction an unknown tag gives null, which lets restore and read-only lookups avoid
        /// creating fragments.
        /// </summary>
        private Fragment? GetOrCreateFragment(string tag, FragmentTransaction? transaction)
        {
            Fragment? fragment = fragmentManager.FindFragmentByTag(tag);
            // A fragment whose adding transaction has not run yet is not found by tag; the cached
            // one is used, so no second fragment is made for the same tag.
            if (fragment == null && currentFragment?.Tag == tag)
            {
                fragment = currentFragment;
            }

            if (fragment == null)
            {
                if (transaction == null)
                {
                    return null;
                }

                // The root tag is built by its own factory method. Every other tag must be
                // registered with the view-model registry.
                if (tag == rootFragmentTag)
                {
                    fragment = FragmentFactory.CreateRootFragment(rootFragmentTag);
                }
                else if (viewModelRegistry.Contains(tag))
                {
                    fragment = FragmentFactory.CreateFragmentFor(viewModelRegistry.GetViewModelWithTag(tag));
                }
                
                Do.Assert(fragment != null, "Failed to construct a fragment for the provided tag: '" + tag + "'");
                // New fragments go into HostContainerId under their tag, so later
                // FindFragmentByTag calls find them.
                transaction.Add(HostContainerId, fragment, tag);
                
                if (!IsActivated)
                {
                    // While inactive, the new fragment is added and detached in one transaction so
                    // it never shows.
                    transaction.Detach(fragment);
                }
            }

            return fragment;
        }

        /// <summary>
        /// Tags without a fragment instance are skipped, for example intermediate tags that were
        /// pushed but never shown.
        /// </summary>
        private void TryClearFragmentInstances(IReadOnlyList<string> tagsToRemove, FragmentTransaction? transaction)
        {
            if (transaction != null)
            {
                foreach (string tag in tagsToRemove)
                {
                    Fragment? fragment = fragmentManager.FindFragmentByTag(tag);
                    if (fragment != null)
                    {
                        transaction.Remove(fragment);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every stacked fragment except the bottom one. The copied list is top first, so
        /// for [B, A, root] the loop takes B and A. The local list hides the field of the same
        /// name.
        /// </summary>
        private void ClearExistingFragments()
        {
            if (BackstackCount > 1)
            {
                FragmentTransaction transaction = CreateTransactionWithOptions(fragmentManager,
                    FragmentPresenterTransactionOptions.None(), animate: false);
                List<string> removed = new List<string>(BackstackCount);
                IReadOnlyList<string> backstack = Backstack;
                for (int i = 0 ; i < BackstackCount - 1 ; i++)
                {
                    removed.Add(backstack[i]);
                }
                TryClearFragmentInstances(removed, transaction);
                CommitTransaction(transaction);

                foreach (string tag in removed)
                {
                    observableOnFragmentRemoved.OnNext(tag);
                }
            }
        }

        /// <summary>
        /// Returns the cached fragment while it is attached and added. Otherwise it resolves the
        /// top tag, creating the fragment only if a transaction is given. If nothing is found, the
        /// old cached value is returned unchanged.
        /// </summary>
        private Fragment? GetCurrentFragment(FragmentTransaction? transaction)
        {
            bool lostFragment = currentFragment is { IsAdded: false };
            if (currentFragment?.IsDetached == false
                && lostFragment == false)
            {
                return currentFragment;
            }

            if (backstack.Count == 0)
            {
                return null;
            }

            if (backstack.Count > 0)
            {
                Fragment? fragment = GetOrCreateFragment(backstack.Peek(), transaction);
                if (fragment != null)
                {
                    currentFragment = fragment;
                }
            }

            return currentFragment;
        }

        public virtual void SaveInstanceState(Bundle? outState)
        {
            if (outState == null)
            {
                return;
            }

            if (currentFragment != null)
            {
                // Written only when a current fragment is known. RestoreFromBundle treats a
                // missing key as "no current fragment".
                outState.PutString(Name + "_" + kKeyCurrentFragment, currentFragment.Tag!);
            }

            // Stack enumeration is top first, so the JSON array holds the tags from top to root.
            JSONArray backstackJson = new JSONArray();
            foreach (string tag in backstack)
            {
                backstackJson.Put(tag);
            }
            outState.PutString(Name + "_" + kKeyStacks, backstackJson.ToString());
        }

        private bool RestoreFromBundle(Bundle? savedState)
        {
            if (savedState == null)
            {
                return false;
            }

            try
            {
                // Looked up with a null transaction, so restoring never creates fragments; a tag
                // unknown to the manager leaves currentFragment null.
                var current = savedState.GetString(Name + "_" + kKeyCurrentFragment);
                if (current != null)
                {
                    currentFragment = GetOrCreateFragment(current, null);
                }
            
                backstack.Clear();
                JSONArray backstackJson = new JSONArray(savedState.GetString(Name + "_" + kKeyStacks));
                // Walks the top-first array backwards so the root is pushed first. [B, A, root] is
                // pushed as root, A, B, giving the saved order again.
                for (int i = backstackJson.Length() - 1; i >= 0; i--)
                {
                    backstack.Push(backstackJson.GetString(i));
                }

                return true;
            }
            catch
            {
                // Any failure while reading leaves an empty stack and no current fragment, so Init
                // rebuilds from the root tag.
                currentFragment = null;
                backstack.Clear();
            }
            
            return false;
        }

        public static FragmentTransaction CreateTransactionWithOptions(FragmentManager fragmentManager,
            FragmentPresenterTransactionOptions options, bool animate)
        {
            FragmentTransaction transaction = fragmentManager.BeginTransaction();

            // Custom animations are set only when animation is wanted and the options give both an
            // enter and an exit animation.
            bool hasAnimationSpecified =
                (animate
                 && options.EnterAnimation.HasValue
                 && options.ExitAnimation.HasValue);

            if (hasAnimationSpecified)
            {
                transaction.SetCustomAnimations(options.EnterAnimation!.Value, options.ExitAnimation!.Value);
            }

            return transaction;
        }

        public static void CommitTransaction(FragmentTransaction transaction)
        {
            // Commit schedules the transaction asynchronously. FindFragmentByTag does not see its
            // fragments until it runs, which is why GetOrCreateFragment also checks the cached
            // fragment.
            transaction.Commit();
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
                // Disposing the subject ends OnFragmentRemoved for subscribers; later pops that
                // call OnNext would meet a disposed subject.
                observableOnFragmentRemoved.Dispose();
            }
        }
    }
}
