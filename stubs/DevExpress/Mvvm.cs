// Stand-in for DevExpress.Mvvm (the MVVM command).
using System;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    // Only ICommand (System.dll) shows in its fields and signatures, so view models that create
    // it load where WPF does not.
    public class DelegateCommand : ICommand
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute();

        public void Execute(object parameter) => execute();
    }
}
