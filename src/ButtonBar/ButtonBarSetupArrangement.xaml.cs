/*
 * Code-behind for a control whose only state is the ButtonModel dependency property, which lets
 * its markup bind to an IManagedButtonModel set from outside; the constructor just loads the
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI.ButtonBar
{
    /// <summary>
    /// Interaction logic for ButtonBarSetupArrangement.xaml
    /// </summary>
    public partial class ButtonBarSetupArrangement : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty ButtonModelProperty =
            DependencyProperty.Register("ButtonModel", typeof(IManagedButtonModel), typeof(ButtonBarSetupArrangement));

        public IManagedButtonModel ButtonModel
        {
            get
            {
                return (IManagedButtonModel)GetValue(ButtonModelProperty);
            }
            set
            {
                SetValue(ButtonModelProperty, value);
            }
        }

        public ButtonBarSetupArrangement()
        {
            InitializeComponent();
        }
    }
}
