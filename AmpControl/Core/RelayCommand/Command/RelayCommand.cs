using System;
using System.Windows.Input;

namespace Core.RelayCommand.Command
{
    /// <summary>
    /// A command that can always execute and runs its action.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        /// <summary>
        /// The action is held as it is given, whatever keepTargetAlive says.
        /// </summary>
        public RelayCommand(Action execute, bool keepTargetAlive = false)
        {
            this._execute = execute;
        }

        /// <summary>
        /// Never raised: the command can always execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this._execute();
        }
    }
}
