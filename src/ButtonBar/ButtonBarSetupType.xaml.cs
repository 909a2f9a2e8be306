/*
 * Code-behind for a user control that only loads its markup-defined content.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Markup;

namespace WindowsUI.ButtonBar {
    public partial class ButtonBarSetupType : UserControl, IComponentConnector {
        public ButtonBarSetupType() {
            InitializeComponent();
        }
    }
}
