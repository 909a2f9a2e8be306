/*
 * Lets the user edit a theme name through the same model and event interfaces as the style dialog,
 * writing the text back to the model only on OK, by button or Enter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for ThemeNameDialog.xaml
    /// </summary>
    public partial class ThemeNameDialog : UserControl
    {
        private IThemeStyleNameDialogWPFModelWrapper modelWrapper;
        private IManagedEventHandler eventHandler;

        public ThemeNameDialog(IThemeStyleNameDialogWPFModelWrapper model, IManagedEventHandler eventWrapper)
        {
            eventHandler = eventWrapper;
            modelWrapper = model;
            // nameTextBox exists only after InitializeComponent, so it is filled from the model
            // afterwards.
            InitializeComponent();
            nameTextBox.Text = modelWrapper.GetName();
        }

        protected void OnOK(object sender, RoutedEventArgs e)
        {
            // The model is updated first so that whatever handles OnOK sees the new name, and
            // cancel never calls SetName.
            modelWrapper.SetName(nameTextBox.Text);
            eventHandler.OnOK();
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            eventHandler.OnCancel();
        }

        private void nameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Enter submits exactly as the OK button does, so the current text is stored.
                OnOK(sender, e);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus plus SelectAll means typing overwrites the prefilled name rather than
            // appending to it.
            nameTextBox.Focus();
            nameTextBox.SelectAll();
        }
    }
}
