/*
 * Redux actions that describe navigation requests, each tagged with the handler key it targets and
 * an ENavigationActionType. Each subclass gives value equality by comparing those two base
 * properties and then its own payload.
 */
using System;
using Redux;

namespace bravarex.Core.Navigation.Store
{
    public abstract class NavigationAction : IAction, IEquatable<NavigationAction>
    {
        protected NavigationAction(string handler, ENavigationActionType actionType)
        {
            Handler = handler;
            ActionType = actionType;
        }

        public string Handler { get; }

        public ENavigationActionType ActionType { get; }

        /// <summary>
        /// Declared with a NavigationAction parameter, so it is an overload next to object.Equals,
        /// not an override of it.
        /// </summary>
        public abstract bool Equals(NavigationAction other); 

        protected bool AreBasePropertiesEqual(NavigationAction other)
        {
            // Uses plain string and enum equality, so two actions with null handlers are equal on
            // this part.
            return this.ActionType == other.ActionType && this.Handler == other.Handler;
        }
    }

    public class ChangeAppTab : NavigationAction
    {
        /// <summary>
        /// Carries an empty handler key; only the tab id identifies the request.
        /// </summary>
        public ChangeAppTab(string tabId) : base(string.Empty, ENavigationActionType.ChangeAppTab)
        {
            TabId = tabId;
        }

        public string TabId { get; }

        public override bool Equals(NavigationAction other)
        {
            // The && stops before the cast when ActionType differs, and each class here uses its
            // own action type, so the cast reaches a ChangeAppTab.
            return AreBasePropertiesEqual(other) &&
                   this.TabId == (other as ChangeAppTab).TabId;
        }
    }

    public class NavigateTo : NavigationAction
    {
        public NavigateTo(string handler, string newRoute) : base(handler, ENavigationActionType.NavigateTo)
        {
            NewRoute = newRoute;
        }

        public string NewRoute { get; }

        public override bool Equals(NavigationAction other)
        {
            return AreBasePropertiesEqual(other) &&
                   this.NewRoute == (other as NavigateTo).NewRoute;
        }
    }

    public class NavigateInto : NavigationAction
    {
        public NavigateInto(string handler, string routeSegment) : base(handler, ENavigationActionType.NavigateIntoRoute)
        {
            RouteSegment = routeSegment;
        }

        public string RouteSegment { get; }

        public override bool Equals(NavigationAction other)
        {
            return AreBasePropertiesEqual(other) &&
                   this.RouteSegment == (other as NavigateInto).RouteSegment;
        }
    }

    public class NavigateMetadata : NavigationAction
    {
        public NavigateMetadata(string handler, NavigateMetadataInformation navigationInfo) : base(handler, ENavigationActionType.NavigateMetadata)
        {
            NavigationInfo = navigationInfo;
        }

        public NavigateMetadataInformation NavigationInfo { get; }

        public override bool Equals(NavigationAction other)
        {
            // The payload comparison is left to NavigateMetadataInformation's own Equals.
            return AreBasePropertiesEqual(other) &&
                   this.NavigationInfo.Equals((other as NavigateMetadata).NavigationInfo);
        }
    }
}
