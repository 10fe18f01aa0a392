/*
 * Holds only a room id; unlike the other params types here, it does not extend
 * IBravarexViewModelParams.
 */
using bravarex.Core.House.ViewModels;

namespace bravarex.Core.House.ViewModels
{
    public interface IConfigurationViewModelParams
    {
        string RoomId { get; }
    }
}
