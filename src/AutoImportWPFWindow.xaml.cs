/*
 * Shows a dialog for an automatic import's layout name, script name and whether the first row
 * holds field names, with the model's file path displayed beside them. Values are loaded from the
 * model on Loaded. The field-name flag is written to the model as soon as the box is toggled,
 * while the two names are written only on OK, followed by CommitUserChanges. OK stays enabled only
 * while both name boxes hold text.
 */
using System.Windows;
using System.Windows.Media;

namespace WindowsUI
{
    /// <summary>
    ///     Dialog for setting up automatic record import, backed by an IAutoImportManagedModelWrapper model.
    /// </summary>
    public partial class AutoImportWPFWindow : FMWindow
    {
        #region Resources
        private const int IDD_AUTOIMPORT_MAINUI = 24037;
        #endregion
        private IAutoImportManagedModelWrapper mModel = null;
        public AutoImportWPFWindow(IAutoImportManagedModelWrapper model) :
            base(IDD_AUTOIMPORT_MAINUI, true, true, false, null)
        {
            InitializeComponent();
            mModel = model;
            Loaded += Window_Loaded;
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string tempString = mModel.GetDisplayPath();
            
            IDC_FILEPATHDISPLAY_ACCESSTEXT.Foreground = System.Windows.Media.Brushes.DarkBlue;
            // AccessText takes "_" as an access-key marker; doubling it shows the path as it is.
            IDC_FILEPATHDISPLAY_ACCESSTEXT.Text = tempString.Replace("_", "__");
            // Any value other than 0 leaves the box unchecked.
            IDC_FIELDNAMES_CHKBOX.IsChecked = mModel.GetFieldNamesRow() == 0; // checked = 0, unchecked = -1

            tempString = mModel.GetLayoutName();
            IDC_LAYOUTNAME_EDIT.Text = tempString;
            tempString = mModel.GetScriptName();
            IDC_SCRIPTNAME_EDIT.Text = tempString;
            MaintainEnablements();
            IDC_LAYOUTNAME_EDIT.Focus();
            IDC_LAYOUTNAME_EDIT.SelectAll();
            
        }

        /// <summary>
        ///     Called frequently to make sure the appropriate controls are enabled/disabled
        /// </summary>
        private void MaintainEnablements()
        {
            // For example, layout "A" with an empty script name disables OK; both boxes need at
            // least one character.
            IDOK.IsEnabled = IDC_LAYOUTNAME_EDIT.Text.Length > 0 && IDC_SCRIPTNAME_EDIT.Text.Length > 0;
        }

        private void On_DontImportFirstRecord_Checked(object sender, RoutedEventArgs e)
        {
            bool dontImportFirstRecordNewState = (bool)IDC_FIELDNAMES_CHKBOX.IsChecked;
            // Stored immediately using the same 0/-1 mapping read on load; Cancel does not undo
            // it.
            mModel.SetFieldNamesRow((short)(dontImportFirstRecordNewState ? 0 : -1));
        }

        private void OnTextChanged_AnyEdit(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            MaintainEnablements();
        }
        /// <summary>
        /// Both names are set before CommitUserChanges so the commit includes them.
        /// </summary>
        private void OnOK(object sender, RoutedEventArgs e)
        {
            mModel.SetLayoutName(IDC_LAYOUTNAME_EDIT.Text);
            mModel.SetScriptName(IDC_SCRIPTNAME_EDIT.Text);
            mModel.CommitUserChanges();
            DialogResult = true;
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Closes without writing the names or setting DialogResult.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
