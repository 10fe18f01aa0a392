/*
 * Base for More-tab view models: passes null for every base constructor argument and skips
 * room-change subscriptions.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings
{
  public abstract class MoreViewModelBase<TParams>
    : BravarexViewModelBase<TParams>
    where TParams : class, IBravarexViewModelParams
  {
    protected MoreViewModelBase()
      : base(null, null, null, null, null)
    {
    }

    protected override bool SubscribeToRoomChanges => false;
  }
}
