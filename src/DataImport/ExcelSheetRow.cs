/*
 * Represents one row of a list of spreadsheet entries for a list view, where a row whose type is
 * "Group" acts as a heading and other rows sit under it. Heading rows are disabled and shown flush
 * left, while item rows are enabled and indented by four spaces. Selection is kept in a private
 * field and raises PropertyChanged so bound views can update.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Security.Cryptography;


namespace WindowsUI.DataImport
{
    public class ExcelSheetRow : FMListViewRowInfo, INotifyPropertyChanged
    {
        #region Public Methods

        /// <summary>
        /// nType and nIndexInCategory are stored unchanged; name becomes the display text and type
        /// decides heading versus item behaviour.
        /// </summary>
        public ExcelSheetRow(int nType, int nIndexInCategory, string name, string type)
        {
            DataType = nType;
            IndexInCategory = nIndexInCategory;
            rowText = name;
            rowType = type;
        }

        #endregion

        #region Public Properties

        public string rowText { get; set; }
        public string rowType { get; set; }
        public int DataType { get; set; }
        public int IndexInCategory { get; set; }
        public override bool IsEnabled
        {
            get
            {
                // The match is exact and case-sensitive, so only the literal "Group" disables a
                // row; any other type, null included, is enabled.
                return rowType != "Group";
            }
        }

        public override string Indent
        {
            get
            {
                // Returns four spaces for item rows and an empty string for "Group" rows; ToString
                // prepends this to the text.
                return rowType != "Group" ? "    " : "";
            }
        }

        public override bool IsSelected
        {
            get { return mIsSelected ; }
            set
            {
                // Raises the event on every set, even when the value is unchanged.
                mIsSelected = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsSelected"));
            }
        }

        public override string ToString()
        {
            // For example, an item row named "Sheet1" returns "    Sheet1", while a group row
            // named "Sheet1" returns "Sheet1".
            return Indent + rowText;
        }

        #endregion

        #region Interface Implementation - INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Data Members

        private bool mIsSelected;

        #endregion
    }
}
