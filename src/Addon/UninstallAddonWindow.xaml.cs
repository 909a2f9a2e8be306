/*
 * Shows a dialog that confirms uninstalling one add-on. The constructor requires a model, sets the
 * window title from a resource format filled with the add-on name, and ticks the delete-tables
 * box. OK passes the add-on ID and the negation of DeleteTables to the model's UninstallAddon,
 * sets DialogResult to true only when it returns 0, and then closes.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;

namespace WindowsUI.Addon
{
    public partial class UninstallAddonWindow : FMWindow
    {
        /// <summary>
        /// Addon Desigtion resource id for the window
        /// </summary>
        private const Int32 DialogID = 08636;
        /// <summary>
        /// Read by okButton_Click and changed only through the DeleteTables property.
        /// </summary>
        private Boolean mDeleteTables = false;
        private String mAddonID;
        private String mAddonName;
        private String mTableOccurrenceName;
        private IAddonSourceModel mModel = null; // reference to model

        public UninstallAddonWindow(IAddonSourceModel model, String addonID, String addonName, String tableOccurrenceName) : base(DialogID, false, true, false, null)
        {
            // Throws before the XAML loads, so no dialog is built without a model.
            mModel = model ?? throw new ArgumentNullException("IUninstallAddonManagedModel");
            mAddonID = addonID;
            mAddonName = addonName;
            mTableOccurrenceName = tableOccurrenceName;

            InitializeComponent();

            // If the resource is missing or isn't a string, the fixed title is used; it has no
            // placeholder, so the add-on name doesn't appear in it.
            string titleStrFormat = this.Resources["TitleStrFormat"] as string;
            if (titleStrFormat == null)
            {
                titleStrFormat = "Uninstall Add-on";
            }
            this.Title = string.Format(titleStrFormat, this.mAddonName);
            this.DeleteTablesCheckBox.IsChecked = true;
        }

        #region Properties
        public string AddonName 
        {
            get { return mAddonName; }
        }

        public string TableOccurrenceName 
        {
            get { return mTableOccurrenceName; }
        }

        public bool DeleteTables 
        {
            get { return mDeleteTables; }
            set { mDeleteTables = value; }
        }
        #endregion

        #region Command Handlers
        private void HelpCommand_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            mModel?.ShowContextualHelp();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // For example, with DeleteTables true the model receives false; any result other than
            // 0 gives DialogResult false.
            if (this.mModel.UninstallAddon(this.mAddonID, !this.mDeleteTables) == 0)
            {
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
            Close();
        }
        #endregion

    }
}
