/*
 * Shows a popover with host address and name fields, filled and titled from its model. OK copies
 * the edited text into the model's host record and then forwards it, while Cancel only forwards.
 */
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI
{
    public partial class AddEditHostPopover : UserControl
    {
        AddEditHostPopoverModel mModel;

        public AddEditHostPopover(IPopoverManagedModel model)
        {
            // The model must be an AddEditHostPopoverModel: with any other type the cast yields
            // null and reading the defaults below throws.
            mModel = model as AddEditHostPopoverModel;
            InitializeComponent();

            HostAddressTxtField.Text = mModel.DefaultHostAddress();
            HostNameTxtField.Text = mModel.DefaultHostName();
            AddEditHostLabel.Content = mModel.DialogTitle();

            // Focus is set on Loaded because a control can't take keyboard focus before it is in
            // the visual tree.
            this.Loaded += new RoutedEventHandler(UserControlLoaded);
        }

        void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            HostAddressTxtField.Focus();
        }

        public void OnOK(object sender, RoutedEventArgs e)
        {
            mModel.mHostRep.HostName = HostNameTxtField.Text;
            mModel.mHostRep.HostAddress = HostAddressTxtField.Text;
            mModel.OnOk(HostNameTxtField.Text, HostAddressTxtField.Text);
        }

        public void OnCancel(object sender, RoutedEventArgs e)
        {
            mModel.OnCancel();
        }
    }
}
