/*
 * Container presenter whose push and pop operations can target a given tab by index. It also
 * exposes the active tab index, an observable that reports changes to it, and a way to switch
 * tabs.
 */
using System;
using System.Collections.Generic;
using AndroidX.Fragment.App;

namespace bravarex.ViewUtil
{
    public interface ITabbedFragmentPresenter : IContainerFragmentPresenter, IDisposable
    {
        int ActiveTabIndex { get; }

        IObservable<int> OnActiveTabIndexChanged { get; }

        void SwitchTab(int tabIndex, bool animated = true);

        void PushFragment(string fragmentTag, int tabIndex, bool animated = true);

        void PushFragments(IReadOnlyList<string> fragmentTag, int tabIndex, bool animated = true);

        bool PopFragment(int tabIndex, bool animated = true);

        bool PopFragments(int depth, int tabIndex, bool animated = true);

        bool PopToRoot(int tabIndex, bool animated = true);
    }
}
