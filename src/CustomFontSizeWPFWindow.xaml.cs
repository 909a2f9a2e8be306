using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for CustomFontSizeWPFWindow.xaml
    /// </summary>
    public partial class CustomFontSizeWPFWindow : FMWindow
    {
        private ICustomFontSizeManagedModelWrapper mModel;

        private const int IDD_CUSTOM_PT_SIZE = 5027;

        /// <summary>
        /// construct the dialog
        /// </summary>
        /// <param name="model">data model that this dialog controls</param>
        public CustomFontSizeWPFWindow(ICustomFontSizeManagedModelWrapper model) : base(IDD_CUSTOM_PT_SIZE, true, true, false)
        {
            this.InitializeComponent();

            mModel = model;

            this.Loaded += Window_Loaded; // to finish initializing ui
        }

        /// <summary>
        /// @return true if text contains only digits; false otherwise
        /// </summary>
        private static bool TextContainsOnlyAllowed(string thetext)
        {
            // A match on any non-digit run rejects the whole input. An empty string has no match,
            // so it counts as allowed.
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(thetext);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // get current font size and show it in edit field
            string currentSize = System.Convert.ToString(mModel.GetFontSize());
            IDC_CUSTOM_PT_FIELD.Text = currentSize;

            DataObject.AddPastingHandler(IDC_CUSTOM_PT_FIELD, OnPastingHandler);
            // Turn off the IME, because composed input can get past the PreviewTextInput digit
            // filter.
            InputMethod.SetIsInputMethodEnabled(IDC_CUSTOM_PT_FIELD, false);

            IDC_CUSTOM_PT_FIELD.Focus();
        }

        private void OnPastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
                return;

            // if what is being pasted is a string with numbers, allow it to be pasted.  Note that it may have digits that
            // result in an over sized font size, the old dialog had the same issue.
            string txt = e.SourceDataObject.GetData(DataFormats.Text) as string;
            // Keep digits and whitespace, then drop plain spaces. Tabs and newlines survive here
            // and make TryParse fail later in OnOK.
            Regex regex = new Regex(@"[^0-9\s]", RegexOptions.None);
            txt = regex.Replace(txt, "");
            txt = txt.Replace(" ", ""); 

            int iCaret = IDC_CUSTOM_PT_FIELD.CaretIndex;
            // Replace the selection with the cleaned paste at the caret. This assumes the caret
            // sits at the selection start; with the caret at the selection end, the insert index
            // can pass the shortened text's end.
            string text = IDC_CUSTOM_PT_FIELD.Text.Remove(IDC_CUSTOM_PT_FIELD.SelectionStart, IDC_CUSTOM_PT_FIELD.SelectionLength);
            var caretAfter = iCaret + txt.Length;
            text = text.Insert(iCaret, txt);
            IDC_CUSTOM_PT_FIELD.Text = text;
            IDC_CUSTOM_PT_FIELD.CaretIndex = caretAfter;
            // Cancel the paste because the text was already written by hand; letting it through
            // would paste the raw clipboard text a second time.
            e.CancelCommand();
        }


        /// <summary>
        /// @return true if given text parses to an int that is within the allowed range, false otherwise
        /// </summary>
        protected bool WithinAllowedRangeText(string thetext)
        {
            int pending;
            if (int.TryParse(thetext, out pending))
            {
                return WithinAllowedRange(pending);
            }

            return false;
        }

        /// <summary>
        /// @return true if given value is within the allowed range, false otherwise
        /// </summary>
        protected bool WithinAllowedRange(int theValue)
        {
            // Both ends of the range are inclusive, and the limits are read from the model on each
            // call.
            return (theValue >= mModel.GetMinCustomSize() && theValue <= mModel.GetMaxCustomSize());
        }


        protected void OnEditPreChange(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !TextContainsOnlyAllowed(e.Text);
        }

        protected void OnEditPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Space arrives as a key, not as text input, so the digit filter in
                // OnEditPreChange never sees it.
                e.Handled = true;  //to disable space key     
            }
        }
   

        protected void OnOK(object sender, RoutedEventArgs e)
        {
            // With an empty field, OK does nothing and the dialog stays open.
            if (IDC_CUSTOM_PT_FIELD.Text.Length > 0)
            {
                // validate once more, less chance for hacking!!
                int pending;
                // Typing and pasting only let digits in, so the value is checked again here. The
                // model's SetFontSize has the final say on range, and a rejected value keeps the
                // dialog open.
                if ((!int.TryParse(IDC_CUSTOM_PT_FIELD.Text, out pending))
                    || (!mModel.SetFontSize(pending)))
                {
                    // make sure the invalid value is selected, and that it has the focus, so that the user can
                    // easily fix it
                    IDC_CUSTOM_PT_FIELD.SelectAll();
                    IDC_CUSTOM_PT_FIELD.Focus();
                    return;
                }

                // if we get this far we are good
                mModel.CommitChanges();
                // DialogResult is set only after CommitChanges, so a true result means the model
                // already holds the new size.
                DialogResult = true;
                Close();
            }
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult leaves the model uncommitted.
            Close();
        }
    }
}
