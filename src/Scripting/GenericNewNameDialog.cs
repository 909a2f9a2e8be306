/*
 * Prompts for a name in a modal window, starting from an existing name, and hands it back through
 * NewName with DialogResult set to true once the OK check passes. The text box uses the dialog
 * itself as its data context, so it is bound to NewName, and PropertyChanged keeps the box and the
 * property in step. Cancel only closes the window and leaves DialogResult unset.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// Interaction logic for GenericNewNameDialog.xaml
    /// </summary>
    public partial class GenericNewNameDialog : FMWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private const int IDD_GENERIC_NEW_NAME = 6527;
        private string _newName;
        private INameValidator mNameValidator;

        public string NewName
        {
            get { return _newName; }
            set
            {
                this._newName = value;
                OnPropertyChanged("NewName");
            }
        }

        public GenericNewNameDialog(INameValidator nameValidator, string title, string oldName, string customizedLabel)
            : base(IDD_GENERIC_NEW_NAME, false, title != Strings.GetLocalizedFMString(FMStringIDs.kScriptingSaveAs), false, null)
        {
            mHasInteropLayer = false;
            mNameValidator = nameValidator;
            InitializeComponent();
            Title = title;

            // An empty customizedLabel keeps the label text from the markup, while a null one
            // throws here.
            if (customizedLabel.Length > 0)
            {
                labelName.Content = customizedLabel;
            }

            textBoxName.DataContext = this;
            NewName = oldName;
            textBoxName.Focus();
        }

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // With no validator, any name is accepted, including an empty one. A rejected name
            // keeps the dialog open and puts focus back in the text box.
            if (mNameValidator == null || mNameValidator.ValidateName(_newName, true))
            {
                this.DialogResult = true;
                this.Close();
                return;
            }
            this.textBoxName.Focus();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.InitWindow(this, false, false);
        }
    }
}
