/*
 * Binds a combo box's selection to a segmented bar model. Each selection change tries to commit at
 * once, and if that attempt changes nothing while the drop-down is open, the commit is retried
 * when the drop-down closes. wasDropDownOpened, doSelectionChangeWhenDropDownClosed and
 * ignoreFirstTime carry that state between the event handlers.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;

namespace WindowsUI.ButtonBar {
    public partial class ButtonBarSetupSelect : UserControl, IComponentConnector {
        private bool ignoreFirstTime = true;
        private bool wasDropDownOpened;
        private bool doSelectionChangeWhenDropDownClosed;

        public ButtonBarSetupSelect() {
            InitializeComponent();

            OptionsComboBox.SelectionChanged += OptionsComboBox_OnSelectionChanged;
            OptionsComboBox.DropDownOpened += OptionsComboBox_DropDownOpened;
            OptionsComboBox.DropDownClosed += OptionsComboBox_DropDownClosed;
        }

        private void OptionsComboBox_DropDownOpened(
            object sender,
            EventArgs e) {
            wasDropDownOpened = true;
            // Starts true so that closing the list without any SelectionChanged still attempts a
            // commit, provided the mouse is over the box or list.
            doSelectionChangeWhenDropDownClosed = true;
        }

        private void OptionsComboBox_DropDownClosed(
            object sender,
            EventArgs e) {
            var comboBoxItem = (ComboBoxItem) OptionsComboBox.ItemContainerGenerator.
                ContainerFromIndex(OptionsComboBox.SelectedIndex);

            // The height of the item's visual root is added to the combo box bounds, so the hit
            // test covers the box plus the open list.
            var primaryElemRoot = GetVisualRootFromChild(comboBoxItem);
            Point mousePoint = Mouse.GetPosition(OptionsComboBox);
            Rect directPopupRect = VisualTreeHelper.GetDescendantBounds(OptionsComboBox);
            if (primaryElemRoot != null)
                directPopupRect.Height += primaryElemRoot.ActualHeight;

            if(doSelectionChangeWhenDropDownClosed && comboBoxItem != null && directPopupRect.Contains(mousePoint))
                OptionComboBox_DoSelectionChange();

            wasDropDownOpened = false;
            doSelectionChangeWhenDropDownClosed = false;
        }

        private void OptionsComboBox_OnSelectionChanged(
            object sender,
            EventArgs e) {
            OptionComboBox_HandleSelectionChange();
        }

        private void OptionsComboBox_SelectionChanged(
            object sender,
            EventArgs e) {
        }

        private void OptionComboBox_HandleSelectionChange() {
            // A pending commit is kept only when this attempt made no change and the drop-down is
            // open; for example, a change skipped by ignoreFirstTime while the list is open is
            // retried on close.
            doSelectionChangeWhenDropDownClosed = (!OptionComboBox_DoSelectionChange() && wasDropDownOpened);
        }

        private bool hasSelectionIndexChangeGuard;

        private bool OptionComboBox_DoSelectionChange() {
            var selectionChanged = false;

            // hasSelectionIndexChangeGuard blocks re-entry, since refreshing the SelectedIndex
            // binding target can raise SelectionChanged again.
            if (!ignoreFirstTime && !hasSelectionIndexChangeGuard &&
                OptionsComboBox.IsVisible) {
                var model = (IManagedSegmentedBarModel) DataContext;

                if (model != null && !model.NoChangeSelectedSegmentIndex) {
                    if (model.SelectedSegmentIndex != OptionsComboBox.SelectedIndex ||
                        OptionsComboBox.SelectedIndex + 1 == model.SelectSegmentOptions.Count) {
                        hasSelectionIndexChangeGuard = true;
                        model.SelectedSegmentIndex =
                            OptionsComboBox.SelectedIndex;

                        var selectedIndexBindingExpression =
                            OptionsComboBox.GetBindingExpression(Selector.SelectedIndexProperty);
                        selectedIndexBindingExpression.UpdateTarget();
                        selectionChanged = true;
                    }
                }
                hasSelectionIndexChangeGuard = false;
            }
            ignoreFirstTime = false;

            return selectionChanged;
        }

        /// <summary>
        /// Returns the topmost visual as a FrameworkElement, or null if that visual is not one or
        /// child is null.
        /// </summary>
        private static FrameworkElement GetVisualRootFromChild(Visual child) {
            Visual curr = child;
            FrameworkElement root = null;

            while (curr != null) {
                root = curr as FrameworkElement;
                curr = VisualTreeHelper.GetParent(curr) as Visual;
            }

            return root;
        }
    }
}
