/*
 * Pairs a label with a command for an onboarding button and relays the command's CanExecuteChanged
 * as a property change on CommandCanExecute, so bindings re-read it; Dispose removes that handler
 * again.
 */
using System;

using MvvmCross.Commands;
using MvvmCross.ViewModels;


namespace bravarex.Core.Onboarding.ViewModel
{
    public class OnboardingButton : MvxNotifyPropertyChanged, IDisposable
	{
        public OnboardingButton(string label, IMvxCommand command)
		{
            Label = label;
            Command = command;
            // The command keeps a reference to this button through this handler until Dispose
            // detaches it.
            Command.CanExecuteChanged += OnCommandCanExecuteChanged;
        }

        public string Label { get; }

        public IMvxCommand Command { get; }

        public bool CommandCanExecute => Command.CanExecute();

        public void OnCommandCanExecuteChanged(object sender, Object e)
        {
            RaisePropertyChanged(nameof(CommandCanExecute));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Command.CanExecuteChanged -= OnCommandCanExecuteChanged;
            }
        }
    }
}
