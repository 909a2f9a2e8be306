namespace WindowsUI
{
    /// <summary>
    /// This event handler gets its closing event routed from the C++ to the inner (WinForms) C# code, which in turn has to forward to the C++
    /// in a different flow.
    /// </summary>
    public interface IManagedEventHandler
    {
        /// <summary>
        /// Routes the dialog's OK or Cancel back into native handling.
        /// </summary>
        void OnOK();
        void OnCancel();
    }

}
