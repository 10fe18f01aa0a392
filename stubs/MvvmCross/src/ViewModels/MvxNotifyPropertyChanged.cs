// Stand-in of MvvmCross: property change notification for view models.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged, INotifyPropertyChanging
    {
    }

    public enum MvxInpcInterceptionResult
    {
        NotIntercepted,
        RaisePropertyChanged,
        DoNotRaisePropertyChanged
    }

    public abstract class MvxNotifyPropertyChanged : IMvxNotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public void RaisePropertyChanged([CallerMemberName] string whichProperty = "")
            => RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            RaisePropertyChanged(((MemberExpression)body).Member.Name);
        }

        public void RaiseAllPropertiesChanged() => RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));

        // As MvvmCross by default: the change is raised on the main thread (at once when already there), if anyone listens.
        public virtual void RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            if (InterceptRaisePropertyChanged(changedArgs) == MvxInpcInterceptionResult.DoNotRaisePropertyChanged || PropertyChanged == null)
            {
                return;
            }
            InvokeOnMainThread(() => PropertyChanged?.Invoke(this, changedArgs), false);
        }

        protected virtual MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
            => MvxInpcInterceptionResult.NotIntercepted;

        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
            => _ = InvokeOnMainThreadAsync(action, maskExceptions);

        // Goes through the registered main-thread dispatcher; without one the action runs here.
        protected Task InvokeOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            if (Mvx.IoCProvider.TryResolve<IMvxMainThreadAsyncDispatcher>(out var dispatcher))
            {
                return dispatcher.ExecuteOnMainThreadAsync(action, maskExceptions);
            }
            try
            {
                action();
            }
            catch (Exception) when (maskExceptions)
            {
            }
            return Task.CompletedTask;
        }
    }
}
