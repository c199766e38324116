/*
 * Wraps a single callback as a WPF ICommand so a bound control can invoke it. The command is
 * always executable, and the command parameter is passed straight to the callback.
 */
using System;
using System.Windows.Input;

namespace EBooking.EServices
{
    public class CommandWrapper : ICommand
    {
        #region Constructors

        public CommandWrapper(ExecuteCallback executeFunc)
        {
            this.executeFunc = executeFunc;
        }

        #endregion Constructors

        #region Properties

        public event EventHandler CanExecuteChanged;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Always true, and nothing in the class raises CanExecuteChanged, so bound controls are
        /// never told to re-query.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            executeFunc(parameter);
        }

        #endregion Methods

        #region Fields

        private ExecuteCallback executeFunc;

        #endregion Fields

        #region Delegates

        public delegate void ExecuteCallback(object parameter);

        #endregion Delegates
    }
}
