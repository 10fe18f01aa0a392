// Stand-in of MvvmCross: the view presenter the app start shows its first view model through (the host registers it).
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
    }
}
