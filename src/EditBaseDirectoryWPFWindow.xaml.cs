using System;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;

using WindowsUI.Common;

//Display Name:		Edit Base Directory
//Event:	Edit Base Directory
//Key Fields Used For Flags:	Select
//Detail 1:	Base Directory (text)
//Detail 3:	Not used
namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for EditBaseDirectory.xaml
    /// </summary>
    public partial class EditBaseDirectoryWPFWindow : FMWindow
    {
        private IEditBaseDirectoryManagedModelWrapper mModel;
        private const int IDD_EDIT_BASE_DIRECTORY = 8894;

        public EditBaseDirectoryWPFWindow(IEditBaseDirectoryManagedModelWrapper model) : base(IDD_EDIT_BASE_DIRECTORY, false, true, false, null)
        {
            InitializeComponent();
            mModel = model;

            Loaded += Window_Loaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = mModel.GetDialogTitle();

            String baseDirectoryName = mModel.GetBaseDirectoryName();

            IDC_BASE_DIRECTORY_EDIT.Text = baseDirectoryName;

            // An empty name cannot be submitted; this matches the text-change handler.
            IDOK.IsEnabled = baseDirectoryName.Length > 0;
            IDC_BASE_DIRECTORY_EDIT.Focus();
        }

        /// <summary>
        /// Enables OK only when a base directory name is entered
        /// </summary>
        protected void OnBaseDirectoryNameTextChange(object sender, RoutedEventArgs e)
        {
            String baseDirectoryName = IDC_BASE_DIRECTORY_EDIT.Text;

            IDOK.IsEnabled = baseDirectoryName.Length > 0;
        }

        protected void OnOK(object sender, RoutedEventArgs e)
        {
            String baseDirectoryName = IDC_BASE_DIRECTORY_EDIT.Text;

            // The model decides whether the name is accepted; on refusal the dialog stays open
            // with focus back on the box.
            if (mModel.AddUpdateBaseDirectory(baseDirectoryName))
            {
                DialogResult = true;
                Close();
            }
            else
            {
                IDC_BASE_DIRECTORY_EDIT.Focus();
            }
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
