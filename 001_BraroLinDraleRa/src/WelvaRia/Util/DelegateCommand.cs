/*
 * ICommand that wraps a parameterless action and an optional condition; CanExecute and Execute
 * both ignore the command parameter.
 */
using System;
using System.Windows.Input;

namespace BraroLin.DraleRa.WelvaRia.Util
{
    /// <summary>
    /// Команда, выполняющая действие; без условия выполнения доступна всегда.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, so WPF re-queries CanExecute after input
        /// changes; this class has no method to raise the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute();
    }
}
