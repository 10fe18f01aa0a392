/*
 * Kinds of room action; IRoomAction.Type holds one of these, and GroupConfiguration is the
 * default.
 */
namespace bravarex.Core.House.ViewModels
{
    public enum ERoomActionType
    {
        GroupConfiguration,
        PinConfiguration,
        SourceConfiguration,
        RenameRoom,
        SystemInfo,
        SystemUpdates,
        AdvancedConfiguration
    }
}
