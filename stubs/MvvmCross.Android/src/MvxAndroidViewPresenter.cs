// Stand-in of MvvmCross.Platforms.Android.Presenters (+Attributes) and MvvmCross.Presenters.Attributes: the Android view presenter
// starts the activity whose MvxActivity<T> matches the requested view model and hands it the view model instance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Fragment.App;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Presenters.Attributes
{
    public abstract class MvxBasePresentationAttribute : Attribute
    {
        public Type ViewType { get; set; }
        public Type ViewModelType { get; set; }
    }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    /// <summary>
    /// This attribute has no properties of its own here. The MvvmCross one also names the host
    /// activity, the container view and whether to add the fragment to the back stack.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxFragmentPresentationAttribute : MvxBasePresentationAttribute
    {
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        private readonly IReadOnlyList<Type> iViewTypes;
        private readonly Dictionary<Type, Func<MvxPresentationHint, Task<bool>>> iHintHandlers = new Dictionary<Type, Func<MvxPresentationHint, Task<bool>>>();

        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            iViewTypes = androidViewAssemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract).ToList();
        }

        protected FragmentManager CurrentFragmentManager => MvxActivity.Current?.SupportFragmentManager;

        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            // Show only starts activities, which it finds by their MvxActivity<T> base, and it
            // ignores presentation attributes. The MvvmCross presenter also shows fragments and
            // dialogs as their attributes direct.
            var activity = iViewTypes.FirstOrDefault(t => ViewModelTypeOf(t, typeof(MvxActivity<>)) == request.ViewModelType);
            if (activity == null) return Task.FromResult(false);
            MvxActivity.Pending[activity] = request;
            var context = global::Android.App.Application.Context;
            context.StartActivity(new Intent(context, activity));
            return Task.FromResult(true);
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint)
            => iHintHandlers.TryGetValue(hint.GetType(), out var handler) ? handler(hint) : Task.FromResult(false);

        public void AddPresentationHintHandler<THint>(Func<THint, Task<bool>> action) where THint : MvxPresentationHint
            => iHintHandlers[typeof(THint)] = hint => action((THint)hint);

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var activity = MvxActivity.Started.LastOrDefault(a => ReferenceEquals(a.DataContext, viewModel));
            activity?.Finish();
            return Task.FromResult(activity != null);
        }

        protected MvxBasePresentationAttribute GetPresentationAttribute(MvxViewModelRequest request)
        {
            foreach (var type in iViewTypes)
            {
                var attribute = type.GetCustomAttribute<MvxFragmentPresentationAttribute>();
                var viewModelType = attribute == null ? null : ViewModelTypeOf(type, null);
                if (viewModelType != null && viewModelType.IsAssignableFrom(request.ViewModelType))
                {
                    attribute.ViewType = type;
                    attribute.ViewModelType = viewModelType;
                    return attribute;
                }
            }
            throw new InvalidOperationException("No view is presented for " + request.ViewModelType.FullName);
        }

        protected IMvxFragmentView CreateFragment(FragmentManager fragmentManager, MvxBasePresentationAttribute attribute, Type fragmentType)
            => (IMvxFragmentView)Activator.CreateInstance(fragmentType);

        // The view model type a view class is written for: the type argument of its generic base (of the given definition, if any).
        private static Type ViewModelTypeOf(Type aView, Type aDefinition)
        {
            for (var t = aView.BaseType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && (aDefinition == null || t.GetGenericTypeDefinition() == aDefinition)) return t.GetGenericArguments()[0];
            }
            return null;
        }
    }
}
