/*
 * Edits an ODBC SQL query setting held by an ISpecifySQLManagedModel. The query comes from either
 * typed SQL text or a calculation, together with a data source name. OnSourceInitialized reads the
 * current values from the model once and uses them to set the radios, labels and edit box. The DSN
 * and calculation buttons ask the model to run its pickers and show what those return. OnOK writes
 * the mode and typed text back through SetSQLQuery and closes with DialogResult true, while
 * OnCancel closes with false. mInitialized is set last during loading and keeps the radio handlers
 * inert until then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    public partial class SpecifySQLUI : FMWindow
    {
        /// <summary>
        /// Mode codes passed to and from the model as plain Int32 values through GetSQLQuery and
        /// SetSQLQuery.
        /// </summary>
        private enum ODBCProfile : int
	    {
		    kODBCQuery = 0,
		    kODBCCalculation = 1
        };

        /// <summary>
        /// Dialog resource identifier handed to the FMWindow base constructor.
        /// </summary>
        private const Int32 IDD_SPECIFY_SQL = 5514;

        private ISpecifySQLManagedModel mModel = null;

        public SpecifySQLUI (ISpecifySQLManagedModel model) : base(IDD_SPECIFY_SQL, true, true, false, null)
        { 
            this.InitializeComponent();
            mModel = model;
        }

        /// <summary>
        /// Stays false until OnSourceInitialized finishes; both radio Checked handlers test it, so
        /// any call made while the loaded state is being applied does nothing.
        /// </summary>
        bool mInitialized = false;


        /// <summary>
        /// Should only be responsible inital settings for any UI elements
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            string DSN, textOrCalc;
            Int32 useCalc = (int)ODBCProfile.kODBCQuery;
            mModel.GetSQLQuery(out useCalc, out DSN, out textOrCalc);

            // A non-empty DSN is shown in double quotes, so MyData becomes "MyData", and an empty
            // one stays empty; GetSQLQuery must return a non-null DSN because its Length is read.
            this.IDC_SPECIFY_SQL_DSN_STATIC.Text = (DSN.Length > 0) ? "\"" + DSN + "\"" : DSN;
            this.IDC_SPECIFY_SQL_CALC_RADIO.IsChecked = (useCalc == (int)ODBCProfile.kODBCCalculation);
            this.IDC_SPECIFY_SQL_TEXT_RADIO.IsChecked = (useCalc == (int)ODBCProfile.kODBCQuery);
            // Only the control matching the mode receives textOrCalc and the other is cleared, so
            // in calculation mode the text shows in the calculation label and the edit box stays
            // empty.
            this.IDC_SPECIFY_SQL_CALC_STATIC.Text = (useCalc == (int)ODBCProfile.kODBCCalculation) ? textOrCalc : "";
            this.IDC_SPECIFY_SQL_CALC_STATIC.IsEnabled = (useCalc == (int)ODBCProfile.kODBCCalculation);
            this.IDC_SPECIFY_SQL_CALC_SPECIFY_BUTTON.IsEnabled = (useCalc == (int)ODBCProfile.kODBCCalculation);
            this.IDC_SPECIFY_SQL_TEXT_EDIT.Text = (useCalc == (int)ODBCProfile.kODBCQuery) ? textOrCalc : "";
            this.IDC_SPECIFY_SQL_TEXT_EDIT.IsEnabled = (useCalc == (int)ODBCProfile.kODBCQuery);

            if (useCalc == (int)ODBCProfile.kODBCQuery)
            {
                // Focus goes to the edit box only in query mode, the only mode in which it is
                // enabled.
                Keyboard.Focus(this.IDC_SPECIFY_SQL_TEXT_EDIT);
            }

            // don't want to respond for any control notifications until the UI has been initialized
            this.IDC_SPECIFY_SQL_TEXT_EDIT.PreviewKeyDown += IDC_SPECIFY_SQL_TEXT_EDIT_PreviewKeyDown;
            mInitialized = true;
        }
        
        protected void OnOK(object sender, RoutedEventArgs e)
        {
            // Only the mode and, in query mode, the edit box text are passed; the DSN argument is
            // always empty, and in calculation mode the text argument is empty too, so the DSN and
            // calculation shown in the labels are not passed here.
            mModel.SetSQLQuery((this.IDC_SPECIFY_SQL_CALC_RADIO.IsChecked == true) ? (int)ODBCProfile.kODBCCalculation : (int)ODBCProfile.kODBCQuery, "", ((this.IDC_SPECIFY_SQL_CALC_RADIO.IsChecked == true)) ?  "" : this.IDC_SPECIFY_SQL_TEXT_EDIT.Text);

            DialogResult = true;
            Close();
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        //----------------------------------------------------------------------------------------------------------
        //	DialogSpecifySQL::OnSpecifyDSN
        //----------------------------------------------------------------------------------------------------------
        private void IDC_SPECIFY_SQL_DSN_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            String origDSN;
            if (mModel.SpecifyDSN(out origDSN))
            {
                // The label changes only when SpecifyDSN returns true, using the same quoting as
                // at load.
                this.IDC_SPECIFY_SQL_DSN_STATIC.Text = (origDSN.Length > 0) ? "\"" + origDSN+ "\"" : origDSN;
            }
        }


        private void IDC_SPECIFY_SQL_CALC_SPECIFY_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            String calcName;
            if (mModel.SpecifyCalc(out calcName))
            {
                // The label keeps its old text when SpecifyCalc returns false.
                this.IDC_SPECIFY_SQL_CALC_STATIC.Text = calcName;
            }

        }

        private void IDC_SPECIFY_SQL_CALC_RADIO_Checked(object sender, RoutedEventArgs e)
        {
            if (mInitialized)
            {
                // Switching to calculation mode restores the calculation label's full opacity
                // instead of toggling IsEnabled, then opens the calculation picker at once, as if
                // its button were clicked.
                this.IDC_SPECIFY_SQL_CALC_SPECIFY_BUTTON.IsEnabled = true;
                this.IDC_SPECIFY_SQL_CALC_STATIC.Opacity = 1f;
                this.IDC_SPECIFY_SQL_TEXT_EDIT.IsEnabled = false;
               IDC_SPECIFY_SQL_CALC_SPECIFY_BUTTON_Click(sender, e);
            }
        }

        //----------------------------------------------------------------------------------------------------------
        //	DialogSpecifySQL::OnSelectText
        //----------------------------------------------------------------------------------------------------------
        private void IDC_SPECIFY_SQL_TEXT_RADIO_Checked(object sender, RoutedEventArgs e)
        {
            if (mInitialized)
            {
                this.IDC_SPECIFY_SQL_CALC_SPECIFY_BUTTON.IsEnabled = false;
                // The label is dimmed to half opacity rather than disabled, so its text stays
                // readable.
                this.IDC_SPECIFY_SQL_CALC_STATIC.Opacity = 0.5;
                this.IDC_SPECIFY_SQL_TEXT_EDIT.IsEnabled = true;
            }
        }


        //----------------------------------------------------------------------------------------------------------
        //	DialogSpecifySQL::IDC_SPECIFY_SQL_TEXT_EDIT_PreviewKeyDown
        //----------------------------------------------------------------------------------------------------------
        private void IDC_SPECIFY_SQL_TEXT_EDIT_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reads the non-public IsExtendedKey property of KeyEventArgs through reflection; with
            // Return down this matches the keypad Enter key, which Windows flags as extended, so
            // only that key confirms the dialog while the main Enter goes to the edit box.
            bool isextended = (bool)typeof(KeyEventArgs).InvokeMember("IsExtendedKey",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty,
                null, e, null);       
            if (Keyboard.IsKeyDown(Key.Return) && isextended)
            {
                // Marking the event handled keeps the key from reaching the edit box; OnOK reads
                // neither argument, so null is accepted.
                e.Handled = true;
                OnOK(sender, null);
            }
        }
    }
}
