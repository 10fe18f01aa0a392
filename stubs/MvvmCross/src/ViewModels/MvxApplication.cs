// Stand-in of MvvmCross: the application class and its app start.
using MvvmCross.IoC;
using MvvmCross.Views;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    public interface IMvxAppStart
    {
        void Start();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
            => Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
    }

    // Builds the first view model from the container and shows it through the registered presenter,
    // once: a second Start does nothing.
    internal sealed class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        private int started;

        public void Start()
        {
            if (System.Threading.Interlocked.Exchange(ref started, 1) == 1)
                return;
            var viewModel = (IMvxViewModel)((MvxIoCContainer)Mvx.IoCProvider).Construct(typeof(TViewModel));
            Mvx.IoCProvider.Resolve<IMvxViewPresenter>().Show(new MvxViewModelInstanceRequest(viewModel));
        }
    }
}
