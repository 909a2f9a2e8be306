/*
 * Shows a modal window summarising an embedding insert: a status text and three labelled counts.
 * The constructor reads the labels and results from the model once, before InitializeComponent, so
 * the bound getters return fixed values. Counts above zero in the second and third categories turn
 * red and show an error icon, and a failed status turns red. Header and description are read from
 * the model on each access, and OK closes the window with DialogResult true.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace WindowsUI.InsertEmbeddingSummary
{
    /// <summary>
    /// Interaction logic for InsertEmbeddingSummaryDialog.xaml
    /// </summary>
    public partial class InsertEmbeddingSummaryDialog : FMWindow
    {
        /// <summary>
        /// Nothing else assigns this field, so StatusLabel returns an empty string.
        /// </summary>
        string mStatusLabel = "";
        string mResultLabel1;
        string mResultLabel2;
        string mResultLabel3;
        bool   mStatusFailed;
        string mStatusText;
        int    mCountOfResult1;
        int    mCountOfResult2;
        int    mCountOfResult3;
        IInsertEmbeddingSummaryManagedModel mModel;

        const int IDD_IMPORT_ITEM_SUMMARY    = 4121;
        public InsertEmbeddingSummaryDialog(IInsertEmbeddingSummaryManagedModel model) : base(model.GetDlgID(), true, true, false, null)
        {
            mModel = model;
            string[] dataCategoryArr;
            mModel.GetLabels(out dataCategoryArr);
            // The labels are taken only when exactly three come back. Otherwise all three stay
            // null.
            if (dataCategoryArr.Length == 3)
            {
                mResultLabel1 = dataCategoryArr[0];
                mResultLabel2 = dataCategoryArr[1];
                mResultLabel3 = dataCategoryArr[2];
            }

            // The return value is kept as the failure flag, which StatusTextColor turns red.
            mStatusFailed = mModel.GetInsertEmbeddingResults(out mStatusText,
                                                    out mCountOfResult1,
                                                    out mCountOfResult2,
                                                    out mCountOfResult3);

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        //
        // Accessor Methods
        public string StatusLabel
        {
            get { return mStatusLabel;}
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
            get { return mCountOfResult1; }
        }
        public int NumOfResult2
        {
            get { return mCountOfResult2; }
        }
        public int NumOfResult3
        {
            get { return mCountOfResult3; }
        }

        public System.Windows.Media.Brush StatusTextColor
        {
            // When the status has not failed, it uses the system window-text brush and so follows
            // the system colour scheme.
            get { return mStatusFailed ? System.Windows.Media.Brushes.Red : System.Windows.SystemColors.WindowTextBrush; }
        }

        public System.Windows.Media.Brush Result2TextColor
        {
            get { return mCountOfResult2 > 0 ? System.Windows.Media.Brushes.Red : System.Windows.SystemColors.WindowTextBrush; }
        }

        public System.Windows.Media.Brush Result3TextColor
        {
            get { return mCountOfResult3 > 0 ? System.Windows.Media.Brushes.Red : System.Windows.SystemColors.WindowTextBrush; }
        }

        public Visibility Result2ErrorIconVisibility
        {
            // Hidden rather than Collapsed keeps the icon's space in the layout. A count of 0
            // hides the icon and a count of 3 shows it.
            get { return mCountOfResult2 > 0 ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility Result3ErrorIconVisibility
        {
            get { return mCountOfResult3 > 0 ? Visibility.Visible : Visibility.Hidden; }
        }

        public string SummaryHeader
        {
            // Asks the model on every read, unlike the counts that were cached in the constructor.
            get { return mModel.GetSummaryHeader(); }
        }

        public string SummaryDescription
        {
            get { return mModel.GetSummaryDescription(); }
        }

        private void IDOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }

}
