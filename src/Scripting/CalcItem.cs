using System.ComponentModel;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// One row of the calculation dialog's function list or completion list. A folder row's tag
    /// is its own name and each function row's tag is the name of the folder it follows, so a
    /// folder finds its children by tag. In a flat (filtered) list every row is already shown,
    /// so folders start expanded there.
    /// </summary>
    public class CalcItem : INotifyPropertyChanged
    {
        private ISearchResult mResult;
        private string mTag;
        private string mText;
        private bool mExpanded;
        private int mIndent;
        private double mItemWidth;

        public CalcItem(ISearchResult result, string parentTag, bool isFilter, bool showPrototype, bool highContrast)
        {
            mResult = result;
            mTag = parentTag;
            mExpanded = isFilter;
            Type = result.GetIconType();
            description = result.GetDescription() ?? "";
            // Function rows show their prototype, e.g. "Abs ( number )"; folders and rows
            // without one show the name.
            string prototype = showPrototype ? result.GetPrototype() : null;
            mText = string.IsNullOrEmpty(prototype) ? result.GetName() : prototype;
        }

        public ISearchResult CalcCompletionResult
        {
            get { return mResult; }
        }

        public string Tag
        {
            get { return mTag; }
        }

        public CalcCompletionType Type { get; }

        public string description;

        public string Tooltip
        {
            get { return mResult.GetTooltip(); }
        }

        public bool Expanded
        {
            get { return mExpanded; }
            set
            {
                mExpanded = value;
                OnPropertyChanged("Expanded");
            }
        }

        public int Indent
        {
            get { return mIndent; }
            set
            {
                mIndent = value;
                OnPropertyChanged("Indent");
            }
        }

        public void SetItemWidth(double newWidth)
        {
            mItemWidth = newWidth;
            OnPropertyChanged("TextWidth");
        }

        /// <summary>
        /// The row width less the 16 px triangle with its 4 px gap, and 16 px per indent level.
        /// </summary>
        public double TextWidth
        {
            get
            {
                double width = mItemWidth - 20 - (16 * mIndent);
                return width < 0 ? 0 : width;
            }
        }

        public override string ToString()
        {
            return mText;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
