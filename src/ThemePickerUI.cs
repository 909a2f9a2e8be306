/*
 * A WPF control that shows the model's themes as a checkable list and reports which ones to
 * import. SetModel copies each theme name into a ThemeInfo collection kept in Resources under
 * "ThemeInfoCollection"; every handler reads that shared collection back. Clicks and the space key
 * check or uncheck every selected row together, and SetButtonStates enables OK only while at least
 * one theme is checked. OK passes the checked positions to the model and then notifies the event
 * handler. Positions in the collection are used as model indices, so both must keep the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for ThemePickerUI.xaml
    /// </summary>
    public partial class ThemePickerUI : UserControl
    {
        public ThemePickerUI(IThemePickerUIWPFModelWrapper model, IManagedEventHandler eventWrapper)
        {
            eventHandler = eventWrapper;
            // The model is set before InitializeComponent, so the collection is already in
            // Resources when the markup loads.
            this.SetModel(model);

            InitializeComponent();
        }

        public void SetModel(IThemePickerUIWPFModelWrapper model)
        {
            modelWrapper = model;

            ObservableCollection<ThemeInfo> themeInfoCollection = new ObservableCollection<ThemeInfo>();
            // Entry i of the collection stands for model theme i; OnOK depends on this.
            for (int index = 0; index < modelWrapper.GetThemeListSize(); index++)
            {
                themeInfoCollection.Add(new ThemeInfo()
                {
                    Name = modelWrapper.GetName(index)
                });
            }
            this.Resources["ThemeInfoCollection"] = themeInfoCollection;
        }

        protected void OnOK(object sender, RoutedEventArgs e)
        {
            ObservableCollection<ThemeInfo> themeInfoCollection = (ObservableCollection<ThemeInfo>)this.Resources["ThemeInfoCollection"];

            for (int index = 0; index < themeInfoCollection.Count(); index++)
            {
                if (themeInfoCollection[index].IsSelected == true)
                {
                    // Only checked themes are reported, always with true; unchecked themes are
                    // never sent as false.
                    modelWrapper.SelectThemeForImport(index, true);
                }
            }
            eventHandler.OnOK();
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            eventHandler.OnCancel();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.fileNameLabel.Content = modelWrapper.GetThemeFileNameString();

            this.SetButtonStates();

            // ContainerFromIndex can return null if the row's container has not been generated
            // yet, so focus is set only when one exists.
            if (listBox1.Items.Count > 0)
            {
                ListViewItem firstItem = listBox1.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                if (firstItem != null)
                {
                    firstItem.Focus();
                }
            }
        }

        private void ThemeInfoCheckBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // If any selected row is already checked, all selected rows are unchecked;
                // otherwise all are checked. For example, with rows 1 and 3 selected and only row
                // 3 checked, both end up unchecked.
                bool newSelectionValue = true;

                ObservableCollection<ThemeInfo> themeInfoCollection = (ObservableCollection<ThemeInfo>)this.Resources["ThemeInfoCollection"];

                List<int> selectedIndicies = GetSelectedIndicies();
                for (int i = 0; i < selectedIndicies.Count; i++)
                {
                    int index = selectedIndicies[i];
                    if (themeInfoCollection[index].IsSelected == true)
                    {
                        newSelectionValue = false;
                        break;
                    }
                }
                for (int i = 0; i < selectedIndicies.Count; i++)
                {
                    SetCheckBoxIsSelected(selectedIndicies[i], themeInfoCollection, newSelectionValue);
                }
                // Marking the key handled stops the event from being processed further once the
                // rows have been set here.
                e.Handled = true;
                this.SetButtonStates();
            }
            else if (e.Key == Key.A)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Ctrl+A selects every row but does not check any; a later space press or
                    // checkbox click applies to all of them.
                    listBox1.SelectAll();
                }
            }
        }

        private void CheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // The clicked checkbox's new state is copied to the other selected rows only when its
            // own row is part of the selection.
            if (e.OriginalSource is CheckBox && sender is ListViewItem)
            {
                bool newSelectionValue = ((CheckBox)e.OriginalSource).IsChecked.Value;

                ListViewItem item = (ListViewItem)sender;
                ObservableCollection<ThemeInfo> themeInfoCollection = (ObservableCollection<ThemeInfo>)this.Resources["ThemeInfoCollection"];

                if (item.IsSelected == true)
                {
                    List<int> selectedIndicies = GetSelectedIndicies();
                    for (int i = 0; i < selectedIndicies.Count; i++)
                    {
                        SetCheckBoxIsSelected(selectedIndicies[i], themeInfoCollection, newSelectionValue);
                    }
                }
                this.SetButtonStates();
            }
        }

        private List<int> GetSelectedIndicies()
        {
            List<int> returnList = new List<int>();
            // Positions in listBox1.Items are returned and later used as indices into the
            // collection, so the list must show the collection in the same order.
            for (int i = 0; i < listBox1.Items.Count; i++)
            {
                ThemeInfo item = (ThemeInfo)listBox1.Items.GetItemAt(i);
                if (listBox1.SelectedItems.Contains(item) == true)
                {
                    returnList.Add(i);
                }
            }
            return returnList;
        }

        private void SetCheckBoxIsSelected(int index,
                                           ObservableCollection<ThemeInfo> themeInfoCollection,
                                           bool selectionValue)
        {
            themeInfoCollection[index].IsSelected = selectionValue;
        }

        private void SetButtonStates()
        {
            // With nothing checked, OK is disabled and Cancel becomes the default button, so Enter
            // cancels; once one theme is checked, OK becomes enabled and the default.
            bool enableOK = false;

            ObservableCollection<ThemeInfo> themeInfoCollection = (ObservableCollection<ThemeInfo>)this.Resources["ThemeInfoCollection"];
            for (int index = 0; index < themeInfoCollection.Count(); index++)
            {
                if (themeInfoCollection[index].IsSelected == true)
                {
                    enableOK = true;
                    break;
                }
            }

            if (enableOK == true)
            {
                this.cancelBtn.IsDefault = false;

                this.okBtn.IsEnabled = true;
                this.okBtn.IsDefault = true;
            }
            else
            {
                this.okBtn.IsEnabled = false;
                this.cancelBtn.IsDefault = true;
            }
        }

        private IThemePickerUIWPFModelWrapper modelWrapper;
        private IManagedEventHandler eventHandler;
    }
}
