using System;
using System.Windows.Input;
using Lanlelor.MS.WP7.Core.Commands;

namespace Lanlelor.MS.WP7.Core.Commands
{

    /// <summary>
    /// Represents a command which interface implementation is provided by two delegates.
    /// </summary>
    public class DelegateCommand : IDelegateCommand
    {
        /// <summary>
        /// Null means the command can always execute.
        /// </summary>
        private readonly Predicate<object> _canExecute;
        private readonly Action<object> _execute;

        /// <summary>
        /// Simplistic Command. Use it when CanExecute is always <code>true</code>.
        /// </summary>
        /// <param name="execute">Executed code</param>
        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// All new implementations of ICommand should use this constructor
        /// </summary>
        /// <param name="execute">Executed code</param>
        /// <param name="canExecute">Predicate indicating whether this command can be executed.</param>
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // execute is not checked; a null delegate fails only when Execute is called.
            _execute = execute;
            _canExecute = canExecute;
        }

        #region ICommand Members

        /// <summary>
        /// Indicates that canExecute status should be reevaluated.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Used to initiate Command canExecute reevaluation.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Must be called by the owner whenever the predicate's inputs change; nothing raises
            // this automatically.
            if (CanExecuteChanged != null) CanExecuteChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Executes this command.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public void Execute(object parameter)
        {
            // Execute does not consult CanExecute; bound controls are expected to check it first.
            _execute(parameter);
        }

        /// <summary>
        /// canExecute predicate evaluation.
        /// </summary>
        /// <param name="parameter">Canexecute parameter.</param>
        /// <returns>False if it's disabled.</returns>
        public bool CanExecute(object parameter)
        {
            // A null predicate counts as always executable.
            return _canExecute == null || _canExecute(parameter);
        }
        #endregion
    }
}
