/*
 * A TextBox that rejects typed characters using two configurable sets, and blocks pasting text
 * that contains any rejected character. Typed input is checked in PreviewTextInput before it
 * reaches the text. The result of the latest keystroke is exposed through InvalidCharacter, which
 * raises PropertyChanged so bindings can react to it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using WM = System.Windows.Media;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for FMFilteredTextBox.xaml
    /// </summary>
    public partial class FMFilteredTextBox : TextBox, System.ComponentModel.INotifyPropertyChanged
    {
        #region Dependency Properties
        /// <summary>
        /// When non-empty, this acts as an allow-list: input whose text is not found in this string
        /// is rejected. Null or empty allows everything.
        /// </summary>
        public static readonly DependencyProperty ValidCharactersProperty =
        DependencyProperty.Register("ValidCharacters",
        typeof(string), typeof(FMFilteredTextBox));

        public static readonly DependencyProperty InvalidCharactersProperty =
        DependencyProperty.Register("InvalidCharacters",
        typeof(string), typeof(FMFilteredTextBox));

        #endregion

        public FMFilteredTextBox()
        {
            InitializeComponent();

            PreviewTextInput += new TextCompositionEventHandler(FMFilteredTextBox_PreviewTextInput);

            InvalidCharacter = false;
            // Default reject set. A value assigned after construction, such as one from markup,
            // replaces it.
            InvalidCharacters = @"""/^*?<>|:\";
        }
        void FMFilteredTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The allow-list check runs first. For example, with ValidCharacters set to
            // "0123456789", typing "a" gives IndexOf -1, so the input is swallowed and
            // InvalidCharacter becomes true.
            if (!string.IsNullOrEmpty(ValidCharacters))
            {
                if (ValidCharacters.IndexOf(e.Text) == -1)
                {
                    e.Handled = true;
                    InvalidCharacter = true;
                    return;
                }
            }

            if (!string.IsNullOrEmpty(InvalidCharacters))
            {
                if (InvalidCharacters.IndexOf(e.Text) > -1)
                {
                    e.Handled = true;
                    InvalidCharacter = true;
                    return;
                }
            }

            // Reaching here means the input passed both checks, so it is let through and the flag
            // is cleared.
            e.Handled = false; ;
            InvalidCharacter = false;
        }

        /// <summary>
        /// Paste is disabled when the clipboard text contains any character of InvalidCharacters;
        /// ValidCharacters is not checked here. Handled is set only when the paste is blocked.
        /// </summary>
        private void CommandBinding_CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            bool invalidClipboardText = false;

            if (Clipboard.ContainsText() && Clipboard.GetText().IndexOfAny(InvalidCharacters.ToCharArray()) > -1)
            {
                invalidClipboardText = true;
            }

            e.CanExecute = !invalidClipboardText;
            e.Handled = invalidClipboardText;
        }

        #region Public Properties
        public string ValidCharacters
        {
            get { return (string)GetValue(ValidCharactersProperty); }
            set { SetValue(ValidCharactersProperty, value); }
        }
        public string InvalidCharacters
        {
            get { return (string)GetValue(InvalidCharactersProperty); }
            set { SetValue(InvalidCharactersProperty, value); }
        }

        bool invalidCharacter;

        /// <summary>
        /// Holds the outcome of the most recent typed input. The setter raises PropertyChanged only
        /// when the value actually changes.
        /// </summary>
        public bool InvalidCharacter
        {
            get { return invalidCharacter; }
            set
            {
                if (invalidCharacter == value)
                    return;

                invalidCharacter = value;
                NotifyPropertyChanged("InvalidCharacter");
            }
        }

        #endregion

        #region INotifyPropertyChanged Implementation
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
