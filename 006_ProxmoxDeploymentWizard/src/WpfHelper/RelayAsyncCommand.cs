using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace EvveVex.SmartDeployment.Clients.Common.WpfHelper
{
    /// <summary>
    /// A command whose work is asynchronous; code can await it through <see cref="ExecuteAsync"/>.
    /// </summary>
    public class RelayAsyncCommand : ICommand
    {
        private readonly Func<object, Task> _execute;

        /// <summary>
        /// Initializes a new command.
        /// </summary>
        /// <param name="execute">What the command does.</param>
        public RelayAsyncCommand(Func<object, Task> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        /// <summary>
        /// Never raised: the command can always run.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        /// <summary>
        /// Returns whether the command can run: always.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the command from a view.
        /// </summary>
        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        /// <summary>
        /// Runs the command and returns when its work is done.
        /// </summary>
        public Task ExecuteAsync(object parameter = null)
        {
            return _execute(parameter);
        }
    }
}
