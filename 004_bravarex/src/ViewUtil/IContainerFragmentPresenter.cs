using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using bravarex.Extensions;
using bravarex.Onboarding;

namespace bravarex.ViewUtil
{
    /// <summary>
    /// Manages the management of the currently presented fragment.
    /// </summary>
    public interface IContainerFragmentPresenter : IDisposable
    {
        /// <summary>
        /// Gets a name that describes what this container is useful for.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets a subject that fires when a view has been removed.
        /// </summary>
        IObservable<string> OnFragmentRemoved { get; }

        /// <summary>
        /// Gets whether any view in the backstack can go back.
        /// </summary>
        bool CanGoBack { get; }

        /// <summary>
        /// Gets a value on the size of the backstack.
        /// </summary>
        int BackstackCount { get; }

        /// <summary>
        /// Gets the curren fragment.
        /// </summary>
        Fragment CurrentFragment { get; }

        /// <summary>
        /// Gets the backstack.
        /// </summary>
        IReadOnlyList<string> Backstack { get; }

        /// <summary>
        /// Pushes the fragment for the tag given
        /// </summary>
        void PushFragment(string fragmentTag, bool animate = true);

        /// <summary>
        /// Pushes the fragment for the tag given
        /// </summary>
        void PushFragments(IReadOnlyList<string> fragmentTags, bool animate = true);

        /// <summary>
        /// Pops the fragment.
        /// </summary>
        bool PopFragment(bool animated = true);

        /// <summary>
        /// Pops the fragments back by the depth.
        /// </summary>
        bool PopFragments(int depth, bool animated = true);

        /// <summary>
        /// Pops the stack back to the root.
        /// </summary>
        bool PopToRoot(bool animated = true);

        /// <summary>
        /// Initializes the containing fragment for the activity.
        /// </summary>
        bool Init(Bundle savedState);

        /// <summary>
        /// Saves the instance state of the fragment.
        /// </summary>
        void SaveInstanceState(Bundle outState);
    }
}
