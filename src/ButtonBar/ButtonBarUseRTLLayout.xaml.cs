/*
 * Code-behind for a WPF user control whose content is defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace WindowsUI.ButtonBar
{
    /// <summary>
    /// Interaction logic for ButtonBarUseRTLLayout.xaml
    /// </summary>
    public partial class ButtonBarUseRTLLayout : UserControl
    {
        public ButtonBarUseRTLLayout()
        {
            // Loads the XAML markup; without this call the control stays empty.
            InitializeComponent();
        }
    }
}
