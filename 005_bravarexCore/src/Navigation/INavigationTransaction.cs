/*
 * Collects presentation steps for one navigation: view models to show with string hints, and close
 * hints, enqueued for later.
 */
using bravarex.Core.Presentation;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace bravarex.Core.Navigation
{
    public interface INavigationTransaction
    {
        void EnqueueShow(IMvxViewModel viewModel, IDictionary<string, string> presentationHint);

        void EnqueueClose(BravarexPresentationHint closeHint);
    }
}
