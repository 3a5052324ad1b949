using System;
using System.Windows.Input;

namespace Launcher.Utilities
{
    /// <summary>
    /// Runs an action with the command parameter. Without a predicate the command can always
    /// execute; WPF asks again whenever the CommandManager suggests it.
    /// </summary>
    internal class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canexecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canexecute = null)
        {
            this.execute = execute;
            this.canexecute = canexecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canexecute == null || canexecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }
    }
}
