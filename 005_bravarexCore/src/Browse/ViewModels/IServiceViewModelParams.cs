/*
 * Minimal parameters for a service screen: the base route values plus one service id.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IServiceViewModelParams : IBravarexViewModelParams
    {
        string ServiceId { get; }
    }
}
