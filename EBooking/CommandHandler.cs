/*
 * ICommand for the view models' buttons: runs an action (CommandHandler) or an action taking the
 * command parameter (CommandParametrizedHandler) while the command is enabled.
 */
using System;
using System.Windows.Input;

namespace EBooking
{
    /// <summary>
    /// Runs the parameterless action on Execute and ignores the command parameter. Whether it is
    /// enabled is fixed once, when the handler is built.
    /// </summary>
    public class CommandHandler : ICommand
    {
        private readonly Action action;
        private readonly bool canExecute;

        public CommandHandler(Action action, bool canExecute)
        {
            this.action = action;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Subscribing hooks WPF's CommandManager.RequerySuggested, so bound controls ask
        /// CanExecute again on each requery, but the answer stays the constructor's flag.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute;

        public void Execute(object parameter) => action();
    }

    /// <summary>
    /// Works like CommandHandler, except that Execute passes the command parameter, which may be
    /// null, on to the action.
    /// </summary>
    public class CommandParametrizedHandler : ICommand
    {
        private readonly Action<object> action;
        private readonly bool canExecute;

        public CommandParametrizedHandler(Action<object> action, bool canExecute)
        {
            this.action = action;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute;

        public void Execute(object parameter) => action(parameter);
    }
}
