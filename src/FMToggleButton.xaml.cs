using System.Windows;
using System.Windows.Controls;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for FMToggleButton.xaml
    /// </summary>
    public partial class FMToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public FMToggleButton()
        {
            InitializeComponent();
        }
        protected override void OnToggle()
        {
            // can't toggle the checkbox back to unchecked if it is checked! 
            // this may not make sense for other cases where the uncheck is desired,
            // but we are using it for tabs for now		
            if (this.IsChecked.Value!=true)
            {
                base.OnToggle();
            }
        }
    }
}
