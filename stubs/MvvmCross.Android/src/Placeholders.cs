// Stand-in of MvvmCross namespaces the app imports but draws nothing from (bindings, exceptions).
namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        OneWay
    }
}

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContextOwner
    {
    }
}

namespace MvvmCross.Exceptions
{
    public class MvxException : System.Exception
    {
    }
}
