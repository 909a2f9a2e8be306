/*
 * A user control with no logic of its own: the constructor only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI.ButtonBar
{
    /// <summary>
    /// Interaction logic for ButtonBarSetupLabel.xaml
    /// </summary>
    public partial class ButtonBarSetupLabel : System.Windows.Controls.UserControl
    {
        public ButtonBarSetupLabel()
        {
            InitializeComponent();
        }
    }
}
