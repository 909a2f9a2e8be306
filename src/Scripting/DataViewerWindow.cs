/*
 * Wraps a data viewer control in a window, showing its authentication view on creation and
 * optionally handing it a script debugger model.
 */
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// Interaction logic for DataViewerWindow.xaml
    /// </summary>
    public partial class DataViewerWindow : Window
    {
        public DataViewerWindow()
        {
            InitializeComponent();
            dataViewerControl.ShowAuthenticate(true);
        }

        public DataViewerWindow(IScriptDebuggerManagedModel model)
            : this()
        {
            // The chained parameterless constructor has already created the control, so it exists
            // when the model is set.
            dataViewerControl.SetModel(model);
        }

    }
}
