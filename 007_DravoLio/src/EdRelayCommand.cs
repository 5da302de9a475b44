/*
 * ICommand that runs a supplied delegate; with no canExecute predicate the command is always
 * enabled. CanExecuteChanged is forwarded to WPF's CommandManager.RequerySuggested, so the enabled
 * state is re-queried on WPF's own requery triggers.
 */
using System;
using System.Windows.Input;

namespace DravoLio
{
    /// <summary>
    /// Команда для привязки к кнопкам и пунктам меню
    /// </summary>
    public class EdRelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public EdRelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
