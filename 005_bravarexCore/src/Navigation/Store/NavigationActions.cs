using Redux;

namespace bravarex.Core.Navigation.Store
{
    public class NavigateMore : NavigationAction
    {
        public NavigateMore(string handler, NavigateMoreInformation navigationInfo) : base(handler, ENavigationActionType.NavigateMore)
        {
            NavigationInfo = navigationInfo;
        }

        public NavigateMoreInformation NavigationInfo { get; }

        public override bool Equals(NavigationAction other)
        {
            return AreBasePropertiesEqual(other) &&
                   ReferenceEquals(this.NavigationInfo, (other as NavigateMore).NavigationInfo);
        }
    }

    /// <summary>
    /// Closes the segment VmSegment and every segment opened after it.
    /// </summary>
    public class NavigateBack : NavigationAction
    {
        public NavigateBack(string handler, string vmSegment) : base(handler, ENavigationActionType.NavigateBack)
        {
            VmSegment = vmSegment;
        }

        public string VmSegment { get; }

        public override bool Equals(NavigationAction other)
        {
            return AreBasePropertiesEqual(other) &&
                   this.VmSegment == (other as NavigateBack).VmSegment;
        }
    }

    public class NavigateRoot : NavigationAction
    {
        public NavigateRoot(string handler) : base(handler, ENavigationActionType.NavigateRoot)
        {
        }

        public override bool Equals(NavigationAction other) => AreBasePropertiesEqual(other);
    }

    /// <summary>
    /// Closes the open action pages of a section, keeping what lies under them.
    /// </summary>
    public class NavigateClearOpenActions : NavigationAction
    {
        public NavigateClearOpenActions(string handler) : base(handler, ENavigationActionType.ClearOpenActions)
        {
        }

        public override bool Equals(NavigationAction other) => AreBasePropertiesEqual(other);
    }

    /// <summary>
    /// Several navigation steps applied in order within one dispatch, so the views see only the end result.
    /// </summary>
    public class NavigateMultiAction : IAction
    {
        public NavigateMultiAction(IReadOnlyList<NavigationAction> actions)
        {
            Actions = actions;
        }

        public IReadOnlyList<NavigationAction> Actions { get; }
    }
}
