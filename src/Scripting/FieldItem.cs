/*
 * Wraps one field search result for a field list and takes a snapshot of its name, kind, data type
 * and tooltip when constructed. Icon picks an image first by kind (normal, calculated or summary)
 * and, for normal fields, by data type, falling back to a help image. FontStyle asks the result
 * live whether the field is external. SetItemWidth stores the row width and notifies TextWidth,
 * which subtracts a fixed 32.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;


namespace WindowsUI.Scripting
{
    class FieldItem : INotifyPropertyChanged
    {
        private ISearchResult mField;
        private string mName;
        private FieldType mFieldType;
        private DBDataType mDataType;
        private string mTooltip;
        private double mItemWidth;

        /// <summary>
        /// The name, kinds and tooltip are copied once. FieldResult and FontStyle still read the
        /// live result.
        /// </summary>
        public FieldItem(ISearchResult field)
        {
            this.mField = field;
            this.mName = field.GetName();
            this.mFieldType = (FieldType)field.GetObjectType();
            this.mDataType = (DBDataType)field.GetDataType();
            this.mTooltip = field.GetTooltip();
        }

        public ISearchResult FieldResult
        {
            get
            {
                return this.mField;
            }
        }

        public string Name
        {
            get
            {
                return mName;
            }
        }

        public void SetItemWidth(double newWidth)
        {
            this.mItemWidth = newWidth;
            // Raises TextWidth because that value is derived from the stored width.
            this.OnPropertyChanged("TextWidth");
        }

        public double TextWidth
        {
            get
            {
                // Example: a width of 200 gives 168. A width under 32 gives a negative value.
                return (this.mItemWidth - 32);
            }
        }

        public string Tooltip
        {
            get
            {
                return mTooltip;
            }
        }

        public System.Windows.FontStyle FontStyle
        {
            get
            {
                if (this.mField.IsExternal())
                    return FontStyles.Italic;
                else
                    return FontStyles.Normal;
            }
        }

        public Brush Foreground
        {
            get
            {
                return System.Windows.SystemColors.WindowTextBrush; // in scripting, disabled columns need no visual notifications
            }
        }

        public System.Windows.Controls.Image Icon
        {
            get
            {
                // Used when the kind is unrecognized, or for a normal field whose data type has no
                // case below.
                String resourcePath = "/WindowsUI;component/FieldPicker/Images/Help_20x20.png";
                if (this.mFieldType == FieldType.kFTNormal)
                {
                    // storage
                    switch (this.mDataType)
                    {
                        case (DBDataType.kDTText):
                            resourcePath = "/WindowsUI;component/FieldPicker/Images/FieldType_Text_20x20.png";
                            break;
                        case (DBDataType.kDTNumber):
                            resourcePath = "/WindowsUI;component/FieldPicker/Images/FieldType_Number_20x20.png";
                            break;
                        case (DBDataType.kDTDate):
                            resourcePath = "/WindowsUI;component/FieldPicker/Images/FieldType_Date_20x20.png";
                            break;
                        case (DBDataType.kDTTime):
                            resourcePath = "/WindowsUI;component/FieldPicker/Images/FieldType_Time_20x20.png";
                            break;
                        case (DBDataType.kDTTimeStamp):
                            resourcePath = "/WindowsUI;component/FieldPicker/Images/FieldType_Timestamp_20x20.png";
                            break;
                        case (DBDataType.kDTBinary):
                            resourcePath = "/WindowsUI;component/FieldPicker/Images/FieldType_Container_20x20.png";
                            break;
                    }
                }
                else if (this.mFieldType == FieldType.kFTCalculated)
                {
                    resourcePath = "/WindowsUI;component/FieldPicker/Images/FieldType_Calculation_20x20.png";
                }
                else if (this.mFieldType == FieldType.kFTSummary)
                {
                    resourcePath = "/WindowsUI;component/FieldPicker/Images/FieldType_Summary_20x20.png";
                }
                // A new Image is created on every read.
                return new Image { Source = new BitmapImage(new Uri(resourcePath, UriKind.Relative)) };
            }
        }

        private void OnPropertyChanged(string name)
        {
            // Copies the handler to a local so a concurrent unsubscribe cannot null it between the
            // check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
