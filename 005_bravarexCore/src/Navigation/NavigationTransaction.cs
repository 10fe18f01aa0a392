/*
 * Collects view model shows and closes for one navigation pass and hands them to the presenter as
 * one batch on the main thread. Show requests are sorted by their presentation hint and close
 * requests by hint type into three groups: onboarding, modals keyed by modal source, and tabs
 * keyed by source tab. Each group is a PresentationChange. An optional tab switch is held
 * alongside them. Commit then replays everything to the presenter in a fixed order and ends with
 * PresentationFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using bravarex.Core.Presentation;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.ViewModels;

namespace bravarex.Core.Navigation
{
    internal class NavigationTransaction : INavigationTransaction
    {
        public NavigationTransaction(IBravarexPresenter presenter) : this(presenter, Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>()) { }
        public NavigationTransaction(IBravarexPresenter presenter, IMvxMainThreadAsyncDispatcher threadDispatcher)
        {
            this.presenter = presenter;
            this.threadDispatcher = threadDispatcher;
            onboardingChanges = new PresentationChange();
            tabPresentationChanges = new Dictionary<string, PresentationChange>();
            modalPresentationChanges = new Dictionary<string, PresentationChange>();
        }

        private readonly IBravarexPresenter presenter;
        private readonly IMvxMainThreadAsyncDispatcher threadDispatcher;
        private readonly PresentationChange onboardingChanges;
        private readonly Dictionary<string, PresentationChange> tabPresentationChanges;
        private readonly Dictionary<string, PresentationChange> modalPresentationChanges;

        /// <summary>
        /// Holds only the most recent ChangeAppTab call; a later call replaces an earlier one.
        /// </summary>
        private TabChangeRequest tabChangeRequest;

        public void ChangeAppTab(string newTabKey, IMvxViewModel tabViewModel)
        {
            tabChangeRequest = new TabChangeRequest(newTabKey, new MvxViewModelInstanceRequest(tabViewModel));
        }

        /// <summary>
        /// Modal hints are tested before onboarding, so a hint that reports both goes to its modal
        /// source's group. Any other hint is grouped under the tab from GetSourceTab, and each
        /// group is created on first use.
        /// </summary>
        public void EnqueueShow(IMvxViewModel viewModel, IDictionary<string, string> presentationHint)
        {
            if (presentationHint.IsModal())
            {
                string modalKey = presentationHint.GetModalSource();
                if(!modalPresentationChanges.ContainsKey(modalKey))
                    modalPresentationChanges[modalKey] = new PresentationChange();
                modalPresentationChanges[modalKey].AddShow(new ShowRequest(viewModel, presentationHint));
                return;
            }

            if (presentationHint.IsOnboarding())
            {
                onboardingChanges.AddShow(new ShowRequest(viewModel, presentationHint));
                return;
            }

            string tabKey = presentationHint.GetSourceTab();
            if(!tabPresentationChanges.ContainsKey(tabKey))
                tabPresentationChanges[tabKey] = new PresentationChange();
            tabPresentationChanges[tabKey].AddShow(new ShowRequest(viewModel, presentationHint));
        }
        
        /// <summary>
        /// The more specific hint types are tested before CloseHint; a hint of none of the three
        /// types throws NotImplementedException.
        /// </summary>
        public void EnqueueClose(BravarexPresentationHint closeHint)
        {
            if (closeHint is CloseOnboardingHint)
            {
                onboardingChanges.AddClose(new CloseRequest(closeHint));
                return;
            }

            if (closeHint is CloseModalHint)
            {
                string modalKey = (closeHint as CloseModalHint).ModalSource;
                if(!modalPresentationChanges.ContainsKey(modalKey))
                    modalPresentationChanges[modalKey] = new PresentationChange();
                modalPresentationChanges[modalKey].AddClose(new CloseRequest(closeHint));
                return;
            }
            
            if (closeHint is CloseHint)
            {
                string tabKey = closeHint.AssociatedTab;
                if(!tabPresentationChanges.ContainsKey(tabKey))
                    tabPresentationChanges[tabKey] = new PresentationChange();
                tabPresentationChanges[tabKey].AddClose(new CloseRequest(closeHint));
                return;
            }
                
            throw new NotImplementedException("That type of nav has not yet been implemented.");
        }

        public void Commit()
        {
            // The lambda reads the queued fields when it runs on the main thread, not at the
            // moment Commit is called.
            threadDispatcher.ExecuteOnMainThreadAsync(() =>
            {
                if (tabChangeRequest != null)
                {
                    presenter.ChangeAppTab(tabChangeRequest.ViewModelRequest, tabChangeRequest.TabKey, suggestedAnimationHint: false);
                }

                bool tabPresentationNeeded = tabPresentationChanges.Any();
                bool modalPresentationNeeded = modalPresentationChanges.Any();
                // Onboarding is a single change object that always exists, so its emptiness is
                // judged by its request lists rather than by a dictionary count.
                bool onboardingPresentationNeeded = onboardingChanges.ShowRequests.Any() || onboardingChanges.CloseRequests.Any();

                // The order is tab switch, modals, tabs, then onboarding. Tabs report further
                // changes only when onboarding work follows, while modals and onboarding always
                // pass false.
                if (modalPresentationNeeded)
                    presenter.ChangeModalPresentation(GetModalChanges(modalPresentationChanges), hasFurtherChanges: false);

                if (tabPresentationNeeded)
                    presenter.ChangeTabPresentation(tabPresentationChanges.ToDictionary(kvp => kvp.Key, kvp => kvp.Value as IPresentationChange), hasFurtherChanges : onboardingPresentationNeeded);
                
                if (onboardingPresentationNeeded)
                    presenter.ChangeOnboardingPresentation(onboardingChanges, hasFurtherChanges: false);
                
                presenter.PresentationFinished();
            }, true);
        }

        /// <summary>
        /// Modal sources with the most close requests come first in the dictionary built here; for
        /// example, source A with 2 closes and source B with 0 give A, then B.
        /// </summary>
        private Dictionary<string, IPresentationChange> GetModalChanges(Dictionary<string, PresentationChange> changes)
        {
            return changes.OrderByDescending(x => x.Value.CloseRequests.Count).ToDictionary(kvp => kvp.Key, kvp => kvp.Value as IPresentationChange);
        }

        /// <summary>
        /// Tuple subclass that pairs the tab key with a request wrapping an existing view model
        /// instance.
        /// </summary>
        private class TabChangeRequest : Tuple<string, MvxViewModelRequest>
        {
            public TabChangeRequest(string tabKey, MvxViewModelRequest viewModelRequest) : base(tabKey, viewModelRequest) { }

            public string TabKey => Item1;

            public MvxViewModelRequest ViewModelRequest => Item2;
        }
    }
}
