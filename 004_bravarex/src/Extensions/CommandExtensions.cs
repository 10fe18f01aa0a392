/*
 * Runs an MvvmCross or plain ICommand only when CanExecute allows it, and reports whether it ran.
 * This lets click handlers skip their own null and CanExecute checks.
 */
using MvvmCross.Commands;
using System.Windows.Input;

namespace bravarex.Extensions
{
    public static class CommandExtensions
    {
        public static bool ExecuteIfAble(this IMvxCommand command)
        {
            // A null command counts as not runnable and returns false without doing anything.
            if(command == null)
            {
                return false;
            }

            // CanExecute is read once, and that single value both gates Execute and is returned,
            // so true means Execute was called.
            var canExecute = command.CanExecute();
            if(canExecute)
            {
                command.Execute();
            }
            return canExecute;
        }

        public static bool ExecuteIfAble<TParam>(this IMvxCommand<TParam> command, TParam param)
        {
            if(command == null)
            {
                return false;
            }

            var canExecute = command.CanExecute(param);
            if(canExecute)
            {
                command.Execute(param);
            }
            return canExecute;
        }

        public static bool ExecuteIfAble(this ICommand command)
        {
            if(command == null)
            {
                return false;
            }

            // The parameterless ICommand overload passes null as the parameter to both CanExecute
            // and Execute.
            var canExecute = command.CanExecute(null);
            if(canExecute)
            {
                command.Execute(null);
            }
            return canExecute;
        }

        public static bool ExecuteIfAble<TParam>(this ICommand command, TParam param)
        {
            if(command == null)
            {
                return false;
            }

            var canExecute = command.CanExecute(param);
            if(canExecute)
            {
                command.Execute(param);
            }
            return canExecute;
        }
    }
}
