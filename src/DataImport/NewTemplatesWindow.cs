/*
 * Supplies the view-model items for a two-level field tree: each FieldCategory names a group and
 * owns an observable list of FieldRepresentation entries. Categories can be expanded, which is on
 * by default and raises PropertyChanged. Fields carry a name, a mapping state that selects a
 * status icon, option flags, a category label and a colour brush. Both types report themselves as
 * enabled and focusable, and a field raises PropertyChanged only when its selection actually
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace WindowsUI.DataImport
{
    public class FieldCategory : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _categorName;
        private System.Collections.ObjectModel.ObservableCollection<FieldRepresentation> _fields;
        private bool _expanded = true;

        /// <summary>
        /// The entry collection is created here and exposed only through a getter, so callers add
        /// fields to this same instance and bound views see each insertion.
        /// </summary>
        public FieldCategory(string name)
        {
            Name = name;
            _fields = new System.Collections.ObjectModel.ObservableCollection<FieldRepresentation>();
        }


        public bool Expanded
        {
            get { return _expanded; }
            // Raises PropertyChanged on every set, so a bound tree node opens or closes with the
            // value.
            set { _expanded = value; OnPropertyChanged("Expanded"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            // Selection is stored without raising PropertyChanged, so a bound view is not told
            // when it is set in code.
            set { _isSelected = value; }
        }

        public bool IsEnabled
        {
            get { return true; }
        }

        public bool IsFocusable
        {
            get { return true; }
        }

        public string Name
        {
            get { return _categorName; }
            set { _categorName = value; }
        }

        public System.Collections.ObjectModel.ObservableCollection<FieldRepresentation> FieldEntries
        {
            get { return _fields; }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }


    public class FieldRepresentation : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isSelected;
        private SolidColorBrush _colorBrush;

        public string fieldName { get; set; }
        public MappingOption mappingState { get; set; }
        public int fieldOptions { get; set; }

        /// <summary>
        /// A new BitmapImage is built on every read, and the icon is not re-notified when
        /// mappingState changes. Any state other than IMPORT, NO_IMPORT or MATCH shows the
        /// invalid icon.
        /// </summary>
        public ImageSource mappingStateIcon
        {
            get
            {
                string imgName = mappingState == MappingOption.IMPORT ? "StateImport.png" 
                    : mappingState == MappingOption.NO_IMPORT ? "StateNoImport.png" 
                    : mappingState == MappingOption.MATCH ? "StateMatch.png" 
                    : "StateInvalid.png";
                return new System.Windows.Media.Imaging.BitmapImage(new Uri("/WindowsUI;component/Import/Images/" + imgName, UriKind.Relative));
            }
        }

        public bool IsEnabled
        {
            get { return true; }
        }
        public bool IsFocusable
        {
            get { return true; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            // Setting the same value again raises nothing, which avoids repeated notifications
            // when views and code both set selection.
            set { if (_isSelected != value) { _isSelected = value; this.OnPropertyChanged("IsSelected"); } }
        }
        public int Expanded { get; set; }

        public string category { get; set; }

        public override string ToString()
        {
            // Uses only the field name, so text searches or default item display show the bare
            // name with no category.
            return fieldName;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public SolidColorBrush FieldColor
        {
            get { return _colorBrush; }
            // The brush is stored without notification, so it should be assigned before the item
            // is displayed.
            set { _colorBrush = value; }
        }


    }
}
