// Stand-in of MvvmCross: commands that run their action only when CanExecute allows it.
using System;
using System.Threading.Tasks;

namespace MvvmCross.Commands
{
    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action iExecute;
        private readonly Func<bool> iCanExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            iExecute = execute ?? throw new ArgumentNullException(nameof(execute));
            iCanExecute = canExecute;
        }

        public bool CanExecute() => iCanExecute == null || iCanExecute();
        public bool CanExecute(object parameter) => CanExecute();

        public void Execute()
        {
            if (CanExecute())
            {
                iExecute();
            }
        }

        public void Execute(object parameter) => Execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> iExecute;
        private readonly Func<T, bool> iCanExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            iExecute = execute ?? throw new ArgumentNullException(nameof(execute));
            iCanExecute = canExecute;
        }

        public bool CanExecute() => CanExecute(default(T));
        public bool CanExecute(object parameter) => CanExecute(ToParameter(parameter));
        public bool CanExecute(T parameter) => iCanExecute == null || iCanExecute(parameter);

        public void Execute() => Execute(default(T));
        public void Execute(object parameter) => Execute(ToParameter(parameter));

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
            {
                iExecute(parameter);
            }
        }

        private static T ToParameter(object aParameter)
        {
            if (aParameter == null) return default;
            if (aParameter is T t) return t;
            return (T)Convert.ChangeType(aParameter, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }
    }

    // Does not start the task again while a run is still going.
    public class MvxAsyncCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Func<Task> iExecute;
        private readonly Func<bool> iCanExecute;
        private int iRunning;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            iExecute = execute ?? throw new ArgumentNullException(nameof(execute));
            iCanExecute = canExecute;
        }

        public bool CanExecute() => iRunning == 0 && (iCanExecute == null || iCanExecute());
        public bool CanExecute(object parameter) => CanExecute();

        public void Execute()
        {
            if (CanExecute())
            {
                _ = Run();
            }
        }

        public void Execute(object parameter) => Execute();

        /// <summary>
        /// This stub has no ExecuteAsync and no Cancel. The MvvmCross async command offers both, so
        /// callers can await a run or cancel it.
        /// </summary>
        private async Task Run()
        {
            if (System.Threading.Interlocked.Exchange(ref iRunning, 1) == 1) return;
            RaiseCanExecuteChanged();
            try
            {
                await iExecute();
            }
            finally
            {
                System.Threading.Interlocked.Exchange(ref iRunning, 0);
                RaiseCanExecuteChanged();
            }
        }
    }
}
