/*
 * Binds a fixed index to a callback as an ICommand, so running the command calls the callback with
 * that index and ignores the command parameter.
 */
using System;
using System.Windows.Input;

namespace WindowsUI
{
    public class AuthenticateExternalAccountCommand : ICommand
    {
        private int mIndex;
        public delegate void StartFunction(int index);
        private StartFunction mStartFunction;
        public AuthenticateExternalAccountCommand(int index, StartFunction aStartFunction)
        {
            mIndex = index;
            mStartFunction = aStartFunction;
        }

        public bool CanExecute(object param)
        {
            return true;
        }
        public void Execute(object param)
        {
            mStartFunction(mIndex);
        }
        /// <summary>
        /// Subscriptions are dropped because CanExecute always returns true, so there is never a
        /// change to raise.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
