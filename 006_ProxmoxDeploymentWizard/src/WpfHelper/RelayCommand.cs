using System;
using System.Windows.Input;

namespace EvveVex.SmartDeployment.Clients.Common.WpfHelper
{
    /// <summary>
    /// A command that hands its work to the delegates it is given.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;
        private EventHandler _canExecuteChanged;

        /// <summary>
        /// Initializes a new command.
        /// </summary>
        /// <param name="execute">What the command does.</param>
        /// <param name="canExecute">Whether it can run; when null, it always can.</param>
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Occurs when the result of <see cref="CanExecute"/> may have changed: when <see cref="RaiseCanExecuteChanged"/>
        /// is called, and whenever WPF asks all commands again (after user input).
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// Returns whether the command can run.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Runs the command.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Tells the bound views to ask <see cref="CanExecute"/> again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            _canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
