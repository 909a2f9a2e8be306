/*
 * Callbacks for growing or shrinking a field picker window, or cancelling.
 */
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI
{
    public interface IFieldPickerEventHandler
    {
        void ResizeWindow(bool grow);

        void OnCancel();
    }

}
