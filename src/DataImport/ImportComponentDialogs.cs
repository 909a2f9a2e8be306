/*
 * Holds two dialogs used during data import, each of which draws its data from a model interface
 * passed to its constructor. ImportSummaryDialog reads labels, counts and a failure flag from its
 * model once at construction and exposes them as read-only properties, together with red or
 * default brushes and icon visibility derived from the counts. SpecifyDelimiterWindow reads the
 * current delimiter into a radio-style choice between four predefined characters and a custom
 * text. It writes the choice back to its model only when OK is pressed. Its OK button state is a
 * computed property that the window refreshes by raising PropertyChanged after loading and on each
 * toggle or text change.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Shell;
using System.Windows.Media.Animation;
using static System.Net.Mime.MediaTypeNames;

namespace WindowsUI.DataImport
{
    /// <summary>
    /// Interaction logic for ImportSummaryDialog
    /// </summary>
    public partial class ImportSummaryDialog : FMWindow
    {
        /// <summary>
        /// These fields are filled in the constructor before InitializeComponent, so bindings see
        /// final values on first read and no change notification is raised.
        /// </summary>
        private string mStatusLabel;
        private string mResultLabel1;
        private string mResultLabel2;
        private string mResultLabel3;
        private bool mStatusFailed = false;
        private string mStatusText;
        private int mNumOfResult1, mNumOfResult2, mNumOfResult3;

        private const int IDD_IMPORT_ITEM_SUMMARY = 4121;
        private const int IDD_IMPORT_SUMMARY = 4120;

        private IImportSummaryManagedModel mModel;

        /// <summary>
        /// The dialog ID, help ID, header, description and log-file action all come from the model,
        /// so one class serves several summary variants.
        /// </summary>
        public ImportSummaryDialog(IImportSummaryManagedModel model) : base(model.GetDlgID(), true, true, false, null)
        {
            mModel = model;
            string[] labels;
            mModel.GetLabels(out labels);
            // Labels are assigned only when at least four come back; with fewer, every label field
            // stays null and the bound labels show nothing.
            if (labels.Length > 3)
            {
                mStatusLabel = labels[0];
                mResultLabel1= labels[1];
                mResultLabel2 = labels[2];
                mResultLabel3 = labels[3];
            }
            // The returned flag marks the import as failed; StatusTextColor turns red when it is
            // true.
            mStatusFailed = mModel.GetImportResults(out mStatusText, out mNumOfResult1, out mNumOfResult2, out mNumOfResult3);

            InitializeComponent();
        }

        public override FMStringIDs ContextualHelpStrID()
        {
            return (FMStringIDs)mModel.GetContextualHelpID();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public string StatusLabel
        {
            get { return mStatusLabel; }
        }

        public string ResultLabel1
        {
            get { return mResultLabel1; }
        }

        public string ResultLabel2
        {
            get { return mResultLabel2; }
        }

        public string ResultLabel3
        {
            get { return mResultLabel3; }
        }

        public string StatusText
        {
            get { return mStatusText; }
        }

        public int NumOfResult1
        {
            get { return mNumOfResult1; }
        }

        public int NumOfResult2
        {
            get { return mNumOfResult2; }
        }

        public int NumOfResult3
        {
            get { return mNumOfResult3; }
        }

        public Brush StatusTextColor
        {
            get { return mStatusFailed ? Brushes.Red : SystemColors.WindowTextBrush; }
        }

        public Brush Result2TextColor
        {
            // The second count is shown in red only in the IDD_IMPORT_SUMMARY variant; in any
            // other variant it keeps the window text colour whatever its value.
            get { return (templateID == IDD_IMPORT_SUMMARY && mNumOfResult2 > 0) ? Brushes.Red : SystemColors.WindowTextBrush; }
        }

        public Brush Result3TextColor
        {
            // Unlike the second count, the third count turns red in every variant whenever it is
            // above zero.
            get { return (mNumOfResult3 > 0) ? Brushes.Red : SystemColors.WindowTextBrush; }
        }

        public Visibility Result2ErrorIconVisibility
        {
            // Hidden rather than Collapsed, so the icon keeps its layout space when not shown.
            get { return (templateID == IDD_IMPORT_SUMMARY && mNumOfResult2 > 0) ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility Result3ErrorIconVisibility
        {
            get { return (mNumOfResult3 > 0) ? Visibility.Visible : Visibility.Hidden; }
        }

        public string SummaryHeader
        {
            get { return mModel.GetSummaryHeader(); }
        }

        public string SummaryDescription
        {
            get { return mModel.GetSummaryDescription(); }
        }

        public Visibility HasLogFile
        {
            // The log-file button is hidden for IDD_IMPORT_SUMMARY and shown for every other
            // dialog ID, such as IDD_IMPORT_ITEM_SUMMARY.
            get { return (templateID == IDD_IMPORT_SUMMARY) ? Visibility.Hidden : Visibility.Visible; }
        }

        private void buttonOpenLog_Click(object sender, RoutedEventArgs e)
        {
            mModel.OpenLogFile();
        }

        private void IDOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }




    /// <summary>
    /// Interaction logic for SpecifyDelimiterWindow
    /// </summary>
    public partial class SpecifyDelimiterWindow : FMWindow, INotifyPropertyChanged
    {
        #region Data Members

        private const int IDD_SPEC_DELIMITER = 6528;

        private ISpecDelimiterManagedModel mModel;

        /// <summary>
        /// Stored as an int flag (non-zero means predefined), because the model exchanges it in
        /// that form.
        /// </summary>
        private int _isPredefined = 1;
        private string _customDelimiter = "";
        /// <summary>
        /// Index into the predefined list: 0 tab, 1 comma, 2 semicolon, 3 space.
        /// </summary>
        private int _indexOfPredefinedDelimiter;

        #endregion

        #region Public Methods

        public SpecifyDelimiterWindow(ISpecDelimiterManagedModel model) : base(IDD_SPEC_DELIMITER, false, false, false, null)
        {
            mModel = model;
            mModel.GetDelimiter(out _isPredefined, out var delimiter);

            // A predefined delimiter that is not a comma, semicolon or space falls to index 0,
            // which OK later writes back as a tab; for example "|" would be saved as "\t" if the
            // user accepts without changes.
            if (_isPredefined != 0)
            {
                if (delimiter == ",")
                {
                    _indexOfPredefinedDelimiter = 1;
                }
                else if (delimiter == ";")
                {
                    _indexOfPredefinedDelimiter = 2;
                }
                else if (delimiter == " ")
                {
                    _indexOfPredefinedDelimiter = 3;
                }
                else
                {
                    _indexOfPredefinedDelimiter = 0;
                }
            }
            else
            {
                // Only the custom path keeps the model's text; on the predefined path
                // _customDelimiter stays empty.
                _customDelimiter = delimiter;
            }

            InitializeComponent();
        }

        #endregion

        #region Public Properties

        public int IndexOfPredefinedDelimiter
        {
            get { return _indexOfPredefinedDelimiter; }
            set { _indexOfPredefinedDelimiter = value; }
        }

        public bool IsPredefinedDelimiter
        {
            get { return _isPredefined != 0; }
            // This setter and the IsCustomDelimiter setter write the same flag, so the two
            // properties are always opposites.
            set { _isPredefined = (value == true) ? 1 : 0; OnPropertyChanged("shouldEnableOkayButton"); }
        }

        public bool IsCustomDelimiter
        {
            get { return _isPredefined == 0; }
            set
            {
                // Setting custom to false switches back to predefined.
                _isPredefined = (value == false) ? 1 : 0;
                OnPropertyChanged("shouldEnableOkayButton");
                if (value)
                {
                    // Focus is queued at Background priority, so it runs after the current input
                    // and binding work has been processed.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        textBoxCustomDelimiter.Focus();
                    }), DispatcherPriority.Background);
                }
            }
        }

        public string CustomDelimiter
        {
            get { return _customDelimiter; }
            set { _customDelimiter = value; }
        }

        public bool shouldEnableOkayButton
        {
            // Stays false until the window has loaded; for a custom delimiter it reads the text
            // box directly, so at least one typed character is needed.
            get { return this.IsLoaded && (_isPredefined != 0 || textBoxCustomDelimiter.Text.Length > 0); }
        }

        #endregion

        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.InitWindow(this, false, false);
            // Posted at Input priority so the notification runs once IsLoaded is true, letting the
            // OK binding re-read the property and enable the button.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (System.Windows.Threading.DispatcherOperationCallback)delegate (object o)
                {
                    OnPropertyChanged("shouldEnableOkayButton");
                    return null;
                }, null);
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult marks the dialog as accepted before the model is updated and
            // the window closed.
            DialogResult = true;

            string delimiter;
            if (_isPredefined != 0)
            {
                switch (_indexOfPredefinedDelimiter)
                {
                    default:
                    case 0:
                        // An index outside 0 to 3 is also treated as tab.
                        delimiter = "\t";
                        break;
                    case 1:
                        delimiter = ",";
                        break;
                    case 2:
                        delimiter = ";";
                        break;
                    case 3:
                        delimiter = " ";
                        break;
                }
            }
            else
            {
                // The custom value comes from the text box itself, not from the CustomDelimiter
                // property.
                delimiter = textBoxCustomDelimiter.Text;
            }

            // The flag is passed as the same 1 or 0 the constructor read, so the model receives
            // the choice in its own form.
            mModel.SetDelimiter(_isPredefined, delimiter);
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult leaves the model's delimiter untouched.
            Close();
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void textBoxCustomDelimiter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Before loading, shouldEnableOkayButton is false in any case, so notifications are
            // sent only after load.
            if (this.IsLoaded)
            {
                OnPropertyChanged("shouldEnableOkayButton");
            }
        }

        #endregion
    }
}
