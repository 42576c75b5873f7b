/*
 * Wraps delegates as a WPF command: Execute runs the action, and CanExecute asks the predicate or
 * is true without one. CanExecuteChanged hands handlers to CommandManager.RequerySuggested, so WPF
 * itself decides when commands are re-queried.
 */
using System;
using System.Windows.Input;

namespace RalvaNix.UI
{
    /// <summary>
    /// Команда, выполняющая переданное действие
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }
}
