// Stand-in of MvvmCross: view model base classes.
namespace MvvmCross.ViewModels
{
    public interface IMvxViewModel
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel
    {
        public abstract void Prepare(TParameter parameter);
    }
}
