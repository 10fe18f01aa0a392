/*
 * Kinds of navigation action; values run from 0 (ChangeAppTab) to 8 (ClearRoot) in declaration
 * order, so inserting a member shifts every later value.
 */
namespace bravarex.Core.Navigation.Store
{
    public enum ENavigationActionType
    {
        // MULTI-SEGMENT
        ChangeAppTab = 0,
        NavigateTo,
        // SEGMENT
        NavigateIntoRoute,
        NavigateMetadata,
        NavigateMore,
        NavigateBack,
        NavigateRoot,
        // INRO
        ClearOpenActions,
        ClearRoot
    }
}
