/*
 * Command built from an execute action and a can-execute check. WPF asks the check again whenever
 * the command manager requeries, so buttons follow the view model's error flags.
 */
using System;
using System.Windows.Input;

namespace RendaTro.Excel.DbfMate.Common
{
    /// <summary>
    /// <see cref="ICommand"/> rooted in view model methods.
    /// </summary>
    public class RootedCommandBase : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RootedCommandBase(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
