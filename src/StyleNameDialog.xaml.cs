/*
 * Lets the user edit a style name: the text box starts with the model's name, and OK (by button or
 * Enter) writes the text back before signalling, while cancel only signals.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for StyleNameDialog.xaml
    /// </summary>
    public partial class StyleNameDialog : UserControl
    {
        private IThemeStyleNameDialogWPFModelWrapper modelWrapper;
        private IManagedEventHandler eventHandler;

        public StyleNameDialog(IThemeStyleNameDialogWPFModelWrapper model, IManagedEventHandler eventWrapper)
        {
            modelWrapper = model;
            eventHandler = eventWrapper;
            // InitializeComponent creates nameTextBox, so it must run before the text box is
            // filled on the next line.
            InitializeComponent();
            nameTextBox.Text = modelWrapper.GetName();
        }

        protected void OnOK(object sender, RoutedEventArgs e)
        {
            // The name is stored before OnOK is signalled, so the OK handler reads the edited
            // value, while cancel leaves the model's name unchanged.
            modelWrapper.SetName(nameTextBox.Text);
            eventHandler.OnOK();
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            eventHandler.OnCancel();
        }

        private void NameTextBox_KeyPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // KeyEventArgs derives from RoutedEventArgs, so the key event can go straight to
                // the OK path.
                OnOK(sender, e);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting all the prefilled text lets the first keystroke replace the old name.
            nameTextBox.Focus();
            nameTextBox.SelectAll();
        }
    }
}
