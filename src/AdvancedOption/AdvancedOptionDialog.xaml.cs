/*
 * Edits an annotation and a field display names setting through a model that holds the stored
 * values. On load, the model must initialize before the controls are filled from it; if it fails,
 * the window closes at once. Checking the box or pressing the specify button asks the model to
 * choose fields, and the box stays checked only if that call succeeds. OK writes both values back
 * and closes only when the model's Close(true) succeeds. Cancel calls Close(false), and so does
 * any close of a dialog not opened from the menu.
 */
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI.AdvancedOption
{
    /// <summary>
    /// Interaction logic for AdvancedOptionDialog.xaml
    /// </summary>
    public partial class AdvancedOptionDialog : FMWindow
    {
        private const int IDD_FIELD_ADVANCED_OPTION_DLOG = 0x2271;

        private IAdvancedOptionManagedModel mModel;

        public AdvancedOptionDialog(IAdvancedOptionManagedModel model)
            : base(IDD_FIELD_ADVANCED_OPTION_DLOG, true, true, false)
        {
            this.mModel = model;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (mModel.Initialize())
            {
                this.Title = mModel.GetTitle();
                this.AnnotationTextBox.Text = mModel.GetAnnotation();
                this.FieldDisplayNamesCheckBox.IsChecked = mModel.IsFieldDisplayNamesEnabled();
            }
            else
            {
                Close();
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            mModel.Close(false);
            this.DialogResult = false;
            this.Close();
        }

        private void FieldDisplayNamesCheckBoxToggled(object sender, RoutedEventArgs e)
        {
            bool newValue = this.FieldDisplayNamesCheckBox.IsChecked == true;

            if (newValue)
            {
                // User just enabled the check. Allow user to specify field(s).
                if (!mModel.SpecifyFieldDisplayNames())
                {
                    // Checking the box is undone if no fields were specified. Unchecking it needs
                    // no model call here.
                    this.FieldDisplayNamesCheckBox.IsChecked = false;
                }
            }
        }

        private void SpecifyFieldDisplayNamesButtonClicked(object sender, RoutedEventArgs e)
        {
            if ( mModel.SpecifyFieldDisplayNames() )
            {
                this.FieldDisplayNamesCheckBox.IsChecked = true;
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            mModel.SetAnnotation(this.AnnotationTextBox.Text);
            mModel.EnableFieldDisplayNames(this.FieldDisplayNamesCheckBox.IsChecked == true);
            // If the model refuses to close, the dialog stays open with the user's edits still in
            // place.
            if (mModel.Close(true))
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close path, including the window's own close control, which skips
            // OnCancel. The model gets Close(false) here unless GetIsFromMenu returns true.
            if (!mModel.GetIsFromMenu())
            {
                mModel.Close(false);
            }
        }

        /// <summary>
        /// Holds the last text the model accepted, so an edit that goes too long can be rolled
        /// back.
        /// </summary>
        private string mLastValidAnnotation = string.Empty;

        private void AnnotationTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            // The model owns the limit. For example, with a maximum of 10, typing an eleventh
            // character puts back the previous 10-character text and selects it.
            if (mModel.DoesAnnotationExceedMax(textBox.Text.Length))
            {
                // Most recent change caused the annotation to exceed
                // max length, so cancel the change by restoring the
                // previous value.
                textBox.Text = this.mLastValidAnnotation;
                textBox.SelectAll();
                textBox.Focus();
            }
            else
            {
                this.mLastValidAnnotation = textBox.Text; // ok to save it
            }
        }
    }
}
