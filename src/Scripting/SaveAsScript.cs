/*
 * Prompts for a script name: the text box's DataContext is this window, and ScriptName's setter
 * raises PropertyChanged; OK hands the name to the IScriptView for validation, closing with
 * DialogResult true only when it passes and otherwise returning focus to the text box.
 */
using System.ComponentModel; // INotifyPropertyChanged
using System.Windows;
using System.Windows.Controls;


namespace WindowsUI.Scripting
{
    /// <summary>
    /// Interaction logic for SaveAsScript.xaml
    /// </summary>
    public partial class SaveAsScript : FMWindow, INotifyPropertyChanged
    {
        private const int IDD_SAVE_AS_SCRIPT = 6527;

        /// <summary>
        /// The minimize button is hidden only when the title equals the localized Save As string.
        /// </summary>
        public SaveAsScript(IScriptView sv, string title, string oldScriptName)
            : base(IDD_SAVE_AS_SCRIPT, resizable: false,
                          hasMinimizeButton: title == Strings.GetLocalizedFMString(FMStringIDs.kScriptingSaveAs) ? false : true)
        {
            InitializeComponent();
            Title = title;
            textBoxScriptName.DataContext = this;
            m_sv = sv;
            ScriptName = oldScriptName;
            // Only an empty name gets the localized default; a null oldScriptName stays null.
            if (ScriptName == string.Empty)
            {
                ScriptName = Strings.GetLocalizedFMString(FMStringIDs.kNewScriptNameStrID);
            }
            textBoxScriptName.Focus();
        }

        public string ScriptName
        {
            get
            {
                return _scriptName;
            }
            set
            {
                _scriptName = value;
                OnPropertyChanged("ScriptName");
            }
        }

        public string _scriptName;

        public event PropertyChangedEventHandler PropertyChanged;

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Validates the backing field, which holds whatever the ScriptName setter last stored.
            if (m_sv.ValidateName(_scriptName, true))
            {
                DialogResult = true;
                Close();
            }
            else
            {
                textBoxScriptName.Focus();
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so ShowDialog reports false.
            Close();
        }

        protected void OnPropertyChanged(string name)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot cause
            // a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private IScriptView m_sv;

        private void SaveAsScriptWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.InitWindow(this, false, false);
        }
    }
}
