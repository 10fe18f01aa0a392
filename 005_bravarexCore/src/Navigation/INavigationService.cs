/*
 * Declares the app's navigation entry points: tab changes, route navigation per named handler,
 * back and root moves, clearing open actions and external URIs; StartMultiNavigation hands out an
 * IMultiNavigation for batching several of these.
 */
using bravarex.Core.Settings.Application;
using MvvmCross.ViewModels;
using System;

namespace bravarex.Core.Navigation
{
    public interface INavigationService
    {
        /// <summary>
        /// Read-only, so callers can check it but not change it.
        /// </summary>
        bool IsNavigating { get; }
        void HandleExternalNavigationRequest(Uri uri);
        void ChangeAppTab(string tabId);
        void NavigateTo(string handler, string newRoute);

        void NavigateInto(string handler, string routeSegment);

        void NavigateInto(string handler, NavigateMetadataInformation navigationInformation);

        void NavigateInto(string handler, NavigateMoreInformation navigationInformation);
        
        void NavigateBack(string handler, string vmSegment);

        void NavigateRoot(string handler);
        
        void ClearOpenActions(string handler);

        IMultiNavigation StartMultiNavigation();
    }
}
