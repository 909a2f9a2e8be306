/*
 * Shows a popover that lists the mapped target fields, each with a checkbox for auto-enter. The
 * model asks the delegate for the field mappings and turns each one into an AutoEnterField. The
 * view loads that list once in its constructor and exposes it for binding. Each checkbox click
 * sends the field name and the new state back to the delegate. Closing the popover sends a
 * dismissal notice to the same delegate.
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
    public class AutoEnterFieldsPopoverModel : BasicPopoverManagedModel
    {
        /// <summary>
        /// Comes from the constructor; every read and write of auto-enter settings, and the close
        /// notice, goes through it.
        /// </summary>
        DataImportPopoverDelegate mDelegate;

        public AutoEnterFieldsPopoverModel(DataImportPopoverDelegate popoverDelegate, Rect ownerRect)
            : base("", ownerRect, PopoverDirection.kPopoverArrowLeft)
        {
            mDelegate = popoverDelegate;
        }

        /// <summary>
        /// Builds a new collection on each call, with one entry per mapping in the delegate's
        /// order; an empty mapping list gives an empty collection.
        /// </summary>
        public void GetAutoEnterFields(out ObservableCollection<AutoEnterFieldsPopover.AutoEnterField> fields)
        {
            List<ImportMappingDialog.FieldMapping> fieldMappings;
            mDelegate.GetAutoEnterFields(out fieldMappings);

            fields = new ObservableCollection<AutoEnterFieldsPopover.AutoEnterField>();
            for (int k = 0; k < fieldMappings.Count(); k++)
            {
                // The check state comes from the kPerformAutoEnter bit of targetFieldOptions.
                AutoEnterFieldsPopover.AutoEnterField data = new AutoEnterFieldsPopover.AutoEnterField
                {
                    fieldName = fieldMappings[k].targetField,
                    doAutoEnter = (fieldMappings[k].targetFieldOptions & (uint)TargetFieldFlags.kPerformAutoEnter) != 0
                };
                fields.Add(data);
            }
        }

        /// <summary>
        /// Only the delegate is told. The AutoEnterField entries already handed to the view are not
        /// changed by this call.
        /// </summary>
        public void SetAutoEnter(string field, bool doAutoEnter)
        {
            mDelegate.SetAutoEnter(field, doAutoEnter);
        }

        /// <summary>
        /// Runs when the popover closes and passes that event on to the delegate.
        /// </summary>
        public override void OnPopoverClosed()
        {
            mDelegate.OnPopoverDismissed();
        }
    }

    public partial class AutoEnterFieldsPopover : UserControl
    {
        AutoEnterFieldsPopoverModel mModel;
        ObservableCollection<AutoEnterField> mAutoEnterFields;

        /// <summary>
        /// The list is fetched before InitializeComponent, so AutoEnterFieldCollection already
        /// holds it when the XAML is built.
        /// </summary>
        public AutoEnterFieldsPopover(IPopoverManagedModel model)
        {
            mModel = model as AutoEnterFieldsPopoverModel;
            mModel.GetAutoEnterFields(out mAutoEnterFields);
            InitializeComponent();
            Loaded += Dialog_Loaded;
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
        }

        //
        // Data Binding
        public ObservableCollection<AutoEnterField> AutoEnterFieldCollection
        {
            get { return mAutoEnterFields; }
        }

        /// <summary>
        /// The field is found from the first TextBlock inside the clicked CheckBox, so that text
        /// must equal the field name. A null IsChecked counts as false, and a click with no
        /// TextBlock found does nothing.
        /// </summary>
        private void AutoEnterCheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox cBox = sender as CheckBox;
            TextBlock tBlock = FMUtils.FindVisualChild<TextBlock>(cBox);
            if ( tBlock != null )
                mModel.SetAutoEnter(tBlock.Text, cBox.IsChecked.GetValueOrDefault());
        }

        //
        // Control state class
        // 
        public class AutoEnterField : INotifyPropertyChanged
        {
            private string _targetField = "";

            /// <summary>
            /// Both properties raise PropertyChanged with their own name on every set, even when
            /// the value is unchanged.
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

            private bool _doAutoEnter = false;
            public bool doAutoEnter
            {
                get
                {
                    return _doAutoEnter;
                }
                set
                {
                    _doAutoEnter = value;
                    NotifyPropertyChanged("doAutoEnter");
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
