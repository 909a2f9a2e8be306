/*
 * Runtime form of the SQL query dialog, offering only typed SQL text and a data source name, with
 * no calculation mode. OnSourceInitialized loads the DSN and text from the model and focuses the
 * edit box, and the DSN button updates its label from the model's picker. OnOK always stores query
 * mode with the edited text and closes with DialogResult true, while OnCancel closes with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    public partial class SpecifySQLUIRT : FMWindow
    {
        /// <summary>
        /// Mode codes passed to and from the model as Int32 values.
        /// </summary>
        private enum ODBCProfile : int
        {
            kODBCQuery = 0,
            kODBCCalculation = 1
        };

        /// <summary>
        /// Dialog resource identifier handed to the FMWindow base constructor.
        /// </summary>
        private const Int32 IDD_SPECIFY_SQL_RUNTIME = 5545;

        private ISpecifySQLManagedModel mModel = null;

        public SpecifySQLUIRT (ISpecifySQLManagedModel model) : base(IDD_SPECIFY_SQL_RUNTIME, true, true, false, null)
        { 
            this.InitializeComponent();
            mModel = model;
        }

        /// <summary>
        /// Should only be responsible inital settings for any UI elements
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            string DSN, textOrCalc;
            Int32 useCalc = (int)ODBCProfile.kODBCQuery;
            mModel.GetSQLQuery(out useCalc, out DSN, out textOrCalc);

            // A non-empty DSN is wrapped in double quotes and an empty one stays empty;
            // GetSQLQuery must supply a non-null DSN because its Length is read.
            this.IDC_SPECIFY_SQL_DSN_STATIC.Text = (DSN.Length > 0) ? "\"" + DSN + "\"" : DSN;
            // textOrCalc goes into the edit box whatever mode GetSQLQuery reports, since this
            // dialog has no calculation field.
            this.IDC_SPECIFY_SQL_TEXT_EDIT.Text = textOrCalc;

            this.IDC_SPECIFY_SQL_TEXT_EDIT.PreviewKeyDown += IDC_SPECIFY_SQL_TEXT_EDIT_PreviewKeyDown;
            Keyboard.Focus(this.IDC_SPECIFY_SQL_TEXT_EDIT);           
        }
        
        protected void OnOK(object sender, RoutedEventArgs e)
        {
            // The mode is always query and the DSN argument is empty, so the DSN shown in the
            // label is not passed here.
            mModel.SetSQLQuery((int)ODBCProfile.kODBCQuery, "", this.IDC_SPECIFY_SQL_TEXT_EDIT.Text);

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
                // The label changes only when SpecifyDSN returns true.
                this.IDC_SPECIFY_SQL_DSN_STATIC.Text = (origDSN.Length > 0) ? "\"" + origDSN+ "\"" : origDSN;
            }
        }
     

        //----------------------------------------------------------------------------------------------------------
        //	DialogSpecifySQL::IDC_SPECIFY_SQL_TEXT_EDIT_PreviewKeyDown
        //----------------------------------------------------------------------------------------------------------
        private void IDC_SPECIFY_SQL_TEXT_EDIT_PreviewKeyDown(object sender, KeyEventArgs e)
        {
           
            // Reads the non-public IsExtendedKey through reflection; with Return down this singles
            // out keypad Enter, which confirms the dialog and is marked handled so the edit box
            // never receives it.
            bool isextended = (bool)typeof(KeyEventArgs).InvokeMember("IsExtendedKey",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty,
                null, e, null);
            
            if (Keyboard.IsKeyDown(Key.Return) && isextended)
            {
                e.Handled = true;
                OnOK(sender, null);
            }
        }
    }
}
