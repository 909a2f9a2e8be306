using System.Windows;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// One item of a launch center's "Show Window" menu: a hidden document window. Choosing it
    /// sends ID_SHOW_WINDOW + index through the window's RelayFMCommand, which hands the command
    /// to the host to show the window.
    /// </summary>
    public class HiddenWindowViewModel
    {
        private readonly int mIndex;
        private readonly WindowStatePair mWindowState;
        private readonly FrameworkElement mOwner;

        public HiddenWindowViewModel(int index, WindowStatePair windowState, FrameworkElement owner)
        {
            mIndex = index;
            mWindowState = windowState;
            mOwner = owner;
        }

        public string Header
        {
            get { return mWindowState._Name; }
        }

        public bool IsEnabled
        {
            get { return mWindowState._Enabled; }
        }

        public ICommand Command
        {
            get { return mOwner.Resources["RelayFMCommand"] as ICommand; }
        }

        public uint CommandParameter
        {
            get { return (uint)FMMenuCmd.ID_SHOW_WINDOW + (uint)mIndex; }
        }
    }
}
