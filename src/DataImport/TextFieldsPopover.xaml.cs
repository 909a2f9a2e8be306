/*
 * Shows a popover that lists the mapped target fields, each with a keep-original-data checkbox.
 * The model gets the mappings from the delegate and reads each field's check state from the option
 * flags. The view binds to the list it fetched in its constructor. Each click sends the field name
 * and the new state back, and closing the popover notifies the delegate.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI.DataImport
{
    public class TextFieldsPopoverModel : BasicPopoverManagedModel
    {
        DataImportPopoverDelegate mDelegate;

        public TextFieldsPopoverModel(DataImportPopoverDelegate popoverDelegate, Rect ownerRect)
            : base("", ownerRect, PopoverDirection.kPopoverArrowLeft)
        {
            mDelegate = popoverDelegate;
        }

        /// <summary>
        /// Returns a new collection on each call, one entry per mapping in the delegate's order,
        /// and an empty one for an empty list.
        /// </summary>
        public void GetTextFields(out ObservableCollection<TextFieldsPopover.TextField> fields)
        {
            List<ImportMappingDialog.FieldMapping> fieldMappings;
            mDelegate.GetTextFields(out fieldMappings);

            fields = new ObservableCollection<TextFieldsPopover.TextField>();
            for (int k = 0; k < fieldMappings.Count(); k++)
            {
                // The check state comes from the kKeepOriginalData bit of targetFieldOptions.
                TextFieldsPopover.TextField data = new TextFieldsPopover.TextField
                {
                    fieldName = fieldMappings[k].targetField,
                    keepOriginalData = (fieldMappings[k].targetFieldOptions & (uint)TargetFieldFlags.kKeepOriginalData) != 0
                };
                fields.Add(data);
            }
        }

        /// <summary>
        /// Only the delegate is updated; the TextField entries held by the view stay as they are.
        /// </summary>
        public void SetKeepOriginalData(string field, bool keepOriginalData)
        {
            mDelegate.SetKeepOriginalData(field, keepOriginalData);
        }

        public override void OnPopoverClosed()
        {
            mDelegate.OnPopoverDismissed();
        }
    }

    public partial class TextFieldsPopover : UserControl
    {
        TextFieldsPopoverModel mModel;
        ObservableCollection<TextField> mTextFields;

        /// <summary>
        /// The list is loaded before InitializeComponent, so TextFieldCollection is filled when the
        /// XAML binds to it.
        /// </summary>
        public TextFieldsPopover(IPopoverManagedModel model)
        {
            mModel = model as TextFieldsPopoverModel;
            mModel.GetTextFields(out mTextFields);
            InitializeComponent();
            Loaded += Dialog_Loaded;
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
        }

        //
        // Data Binding
        public ObservableCollection<TextField> TextFieldCollection
        {
            get { return mTextFields; }
        }

        /// <summary>
        /// The field name is read from the first TextBlock inside the clicked CheckBox. A null
        /// IsChecked counts as false, and the click is ignored when no TextBlock is found.
        /// </summary>
        private void TextFieldCheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox cBox = sender as CheckBox;
            TextBlock tBlock = FMUtils.FindVisualChild<TextBlock>(cBox);
            if (tBlock != null)
                mModel.SetKeepOriginalData(tBlock.Text, cBox.IsChecked.GetValueOrDefault());
        }

        //
        // Control state class
        // 
        public class TextField : INotifyPropertyChanged
        {
            private string _targetField = "";

            /// <summary>
            /// Each set raises PropertyChanged with the property's name, even when the value is
            /// unchanged.
            /// </summary>
            public string fieldName
            {
                get
                {
                    return _targetField;
                }
                set
                {
                    _targetField = value;
                    NotifyPropertyChanged("fieldName");
                }
            }

            private bool _keepOriginalData = false;
            public bool keepOriginalData
            {
                get
                {
                    return _keepOriginalData;
                }
                set
                {
                    _keepOriginalData = value;
                    NotifyPropertyChanged("keepOriginalData");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void NotifyPropertyChanged(String propName)
            {
                // The event is raised only when a handler is attached.
                if (PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
