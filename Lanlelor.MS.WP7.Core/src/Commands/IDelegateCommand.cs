using System.Windows.Input;

namespace Lanlelor.MS.WP7.Core.Commands
{
    /// <summary>
    /// Whrapper over ICommand
    /// </summary>
    public interface IDelegateCommand : ICommand
    {
        /// <summary>
        /// Allows instant raised event of canExecuteChanged
        /// </summary>
        void RaiseCanExecuteChanged();
    }
}
