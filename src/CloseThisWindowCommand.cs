/*
 * A single shared command that closes the Window passed as its parameter and does nothing for any
 * other parameter.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WindowsUI
{
    public class CloseThisWindowCommand : ICommand
    {
        public static readonly ICommand Instance = new CloseThisWindowCommand();

        private CloseThisWindowCommand()
        {
        }

        public Boolean CanExecute(Object parameter)
        {
            return parameter is Window;
        }

        /// <summary>
        /// Handlers are never stored, so bound controls are never told to re-query CanExecute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(Object parameter)
        {
            if (CanExecute(parameter))
                ((Window)parameter).Close();
        }
    }
}
