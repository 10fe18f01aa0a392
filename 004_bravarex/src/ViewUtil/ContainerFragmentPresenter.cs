/*
 * Presenter that runs inside a fixed host container, passes all of its settings to
 * FragmentPresenterBase and activates itself when constructed.
 */
using AndroidX.Fragment.App;

namespace bravarex.ViewUtil
{
    internal class ContainerFragmentPresenter : FragmentPresenterBase, IContainerFragmentPresenter
    {
        public ContainerFragmentPresenter(
            string name,
            int hostContainerId,
            FragmentManager fragmentManager,
            IViewModelRegistry viewModelRegistry,
            string rootfragmentTag)
            : base(name, hostContainerId, fragmentManager, viewModelRegistry, rootfragmentTag)
        {
            // Activation with null is the last construction step, so the base presenter's Activate
            // runs before the constructor returns.
            Activate(null);
        }
    }
}
