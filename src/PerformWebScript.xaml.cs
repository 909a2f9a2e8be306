/*
 * Edits a script step's target name, function and ordered list of parameter calculations, each
 * stored in the model at a numbered calculation slot. The constructor picks the slot layout from
 * the model's step ID. Window_Loaded and LoadParameterList then read the slots into the two text
 * boxes and the ListView, whose rows carry 1-based Row numbers that handlers map back to slots as
 * Row - 1 + startOfParamCalPos. Adding, removing, reordering and inline editing change the model
 * first, and most of them then rebuild the list from it. The flags isDragging, isInlineEditing,
 * isParamSelectionChanging and isCanceled coordinate the mouse, drag-and-drop and edit handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;

using WindowsUI.Common;

//Display Name:	Perform Script
//Event:	Perform Script
//Detail 1:	Name (calculation)
//Detail 2:	Function (calculation)
//Detail 3:	Parameters (calculation)

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for PerformWebScript.xaml
    /// </summary>
    public partial class PerformWebScript : FMWindow
    {
        /// <summary>
        /// Holds the calculation slots. Every read and write of a calculation goes through it by
        /// slot index.
        /// </summary>
        private IPerformWebScriptManagedModelWrapper mModel;
        private bool stopRefreshControls; // true to prevent infinite loops when refreshing controls. When a control updates, its corresponding event handler may be called and end up updating the same controls.
        /// <summary>
        /// Window-relative point recorded on left press. PreviewMouseMove compares it against the
        /// current pointer position to decide when a drag starts.
        /// </summary>
        private Point mouseStartPoint;
        /// <summary>
        /// Set just before DoDragDrop and cleared on Drop. DragOver and PreviewDragLeave draw or
        /// remove the insertion line only while it is true.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// At most one insertion line is shown at a time. It is replaced when the target row or the
        /// target half of that row changes.
        /// </summary>
        private FMInsertionAdorner insertionAdorner;
        /// <summary>
        /// True from EditExecuted until a save succeeds or an edit is reverted. While it is true,
        /// PreviewMouseMove does not start a drag, so selecting text inside the editor does not
        /// move the row.
        /// </summary>
        private bool isInlineEditing;
        /// <summary>
        /// Set by the Cancel handler, by a left press on Cancel and by Closing. Once it is set,
        /// SaveExecuted returns without validating or writing the edited parameter.
        /// </summary>
        private bool isCanceled;
        /// <summary>
        /// Re-entrancy guard, because setting SelectedItem inside the selection handler raises
        /// SelectionChanged again.
        /// </summary>
        private bool isParamSelectionChanging;
        private const int IDD_PERFORM_SCRIPT = 0; // Reuse perform script window

        // positions in m_calcs array
        public enum CalcDiskPosition
        {
            /// <summary>
            /// There are two slot layouts. The standard layout uses slots 0 and 1 and puts
            /// parameters from 10; the LLM prompt steps use 20 and 21 and put parameters from 30.
            /// For example, the third parameter (Row 3) in the standard layout is slot 3 - 1 + 10 =
            /// 12.
            /// </summary>
            kNameCalculationPos = 0,
            kFunctionCalculationPos = 1,
            kStartOfParameterCalculationPos = 10,
            kLLPromptWebNameCalculationPos = 20,
            kLLPromptWebFunctionCalculationPos = 21,
            kLLPromptWebStartOfParameterCalculationPos = 30
        };
        /// <summary>
        /// Step IDs that switch the window to the second slot layout.
        /// </summary>
        private const int LLM_PROMPT_SCITPT_STEP = 214;
        private const int LLM_PROMPT_WITH_TOOLS_SCRIPT_STEP = 220;
        private int stepID;
        /// <summary>
        /// Chosen once in the constructor; every later slot lookup in this class uses these three
        /// values.
        /// </summary>
        private int nameCalcPos;
        private int funcCalcPos;
        private int startOfParamCalPos;

        public PerformWebScript(IPerformWebScriptManagedModelWrapper model) : base(IDD_PERFORM_SCRIPT, true, true, false, null)
        {
            InitializeComponent();
            mModel = model;
            stepID = mModel.GetScriptStepID();
            // For example, step 220 gives name slot 20, function slot 21 and parameters from slot
            // 30.
            if (stepID == LLM_PROMPT_SCITPT_STEP || stepID == LLM_PROMPT_WITH_TOOLS_SCRIPT_STEP)
            {
                nameCalcPos = (int)CalcDiskPosition.kLLPromptWebNameCalculationPos;
                funcCalcPos = (int)CalcDiskPosition.kLLPromptWebFunctionCalculationPos;
                startOfParamCalPos = (int)CalcDiskPosition.kLLPromptWebStartOfParameterCalculationPos;
            }
            else
            {
                nameCalcPos = (int)CalcDiskPosition.kNameCalculationPos;
                funcCalcPos = (int)CalcDiskPosition.kFunctionCalculationPos;
                startOfParamCalPos = (int)CalcDiskPosition.kStartOfParameterCalculationPos;
            }
            // Runs after the slot positions are chosen, because the text boxes are given those
            // slots.
            ObjectNameTB.SetAssociatedButton(nameCalcPos, ObjectNameButton, mModel);
            FunctionTB.SetAssociatedButton(funcCalcPos, FunctionButton, mModel);
            Loaded += Window_Loaded;
            // Runs for every close, including OK, so any inline save raised during or after
            // closing returns early.
            Closing += (sender, e) => { isCanceled = true; };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Passed by ref as the buffer the model fills, and reused for the function slot.
            String calculationString = "";
            mModel.GetCalcString(nameCalcPos, ref calculationString);
            ObjectNameTB.Text = calculationString;

            mModel.GetCalcString(funcCalcPos, ref calculationString);
            FunctionTB.Text = calculationString;

            LoadParameterList();

            // nothing is selected by default.

            ObjectNameTB.SelectAll();
            Keyboard.Focus(ObjectNameTB);
            // No row is selected after loading, so there is nothing to remove yet.
            ParameterRemoveButton.IsEnabled = false;
        }

        private void LoadParameterList()
        {
            // Rebuilds the list from the model, numbering rows 1..n. Row i+1 reads slot i +
            // startOfParamCalPos; for example, two parameters in the standard layout read slots 10
            // and 11. Because the rows are recreated, any earlier selection and item references
            // are lost, and callers that need a selection restore it themselves.
            ParameterList.Items.Clear();
            int numParameters = mModel.GetNumberOfParameters();
            String calculationString = "";
            for (int i = 0; i < numParameters; i++)
            {
                mModel.GetCalcString(i + startOfParamCalPos, ref calculationString);
                ParameterList.Items.Add(new ListViewData(i + 1,
                    calculationString));
            }
            ParameterList.Items.Refresh();
        }

        private void DoSpecifyName(object sender, RoutedEventArgs e)
        {
            String calculationString = ObjectNameTB.Text;
            // The text is passed by ref and replaced only when the call returns true. The slot
            // itself is not written here; OK writes the name and function slots.
            if (mModel.SpecifyCalcString(nameCalcPos, ref calculationString))
            {
                ObjectNameTB.Text = calculationString;
                ObjectNameTB.Focus();
                ObjectNameTB.SelectAll();
            }
        }

        private void DoSpecifyFunction(object sender, RoutedEventArgs e)
        {
            String calculationString = FunctionTB.Text;
            if (mModel.SpecifyCalcString(funcCalcPos, ref calculationString))
            {
                FunctionTB.Text = calculationString;
                FunctionTB.Focus();
                FunctionTB.SelectAll();
            }
        }

        private void DoSpecifyParameter(object sender, RoutedEventArgs e)
        {
        }

        private void DoAddParameter(object sender, RoutedEventArgs e)
        {
            // The model inserts relative to the selected index (-1 when nothing is selected). The
            // list is then updated by hand to match, without reloading.
            mModel.AddFcnParameter(ParameterList.SelectedIndex);
            if (ParameterList.SelectedIndex == -1)
            {
                // With nothing selected, a blank row is appended at the end and selected.
                ParameterList.Items.Add(new ListViewData(ParameterList.Items.Count + 1, ""));
                ParameterList.SelectedIndex = ParameterList.Items.Count - 1;
            }
            else
            {
                // The new row is inserted below the selection and selected. All rows are then
                // renumbered because the new item was created with Row 0. For example, with rows
                // 1, 2, 3 and index 0 selected, the new row becomes 2 and the old rows 2 and 3
                // become 3 and 4.
                ParameterList.Items.Insert(ParameterList.SelectedIndex + 1, new ListViewData(0, ""));
                ParameterList.SelectedIndex++;
                int i = 1;
                foreach (ListViewData item in ParameterList.Items)
                {
                    item.Row = i;
                    i++;
                }
            }
            ParameterList.Items.Refresh();
            ParameterList.ScrollIntoView(ParameterList.SelectedItem);
            UpdateParameterEditBoxFromSelection();
            // The new row's container may not be generated yet. UpdateLayout forces generation so
            // its inline editor can be found and switched into edit mode.
            var container = (ListViewItem)ParameterList.ItemContainerGenerator.ContainerFromItem(ParameterList.SelectedItem);
            if (container == null)
            {
                ParameterList.UpdateLayout();
                container = (ListViewItem)ParameterList.ItemContainerGenerator.ContainerFromItem(ParameterList.SelectedItem);
            }
            var editableTextBox = WindowsUI.Common.Helper.FindVisualChild<FMInlineEditableTextBox>(container);
            if (editableTextBox != null)
            {
                editableTextBox.IsEditing = true;
            }
        }

        private void DoRemoveParameter(object sender, RoutedEventArgs e)
        {
            // Without a selection there is nothing to remove.
            if (ParameterList.SelectedIndex == -1)
            {
                return;
            }
            // The index is kept before removal, because removing the item clears the selection.
            int removingIndex = ParameterList.SelectedIndex;
            ParameterList.Items.Remove(ParameterList.SelectedItem);
            mModel.RemoveFcnParameter(removingIndex);

            // If the user removed the last parameter, disable the remove 
            // button:
            if (ParameterList.SelectedIndex == -1)
            {
                ParameterRemoveButton.IsEnabled = false;
            }

            // Reload all:
            LoadParameterList();
            // Selection is restored to the same index, or to the last row when the removed row was
            // the last. For example, removing index 2 of 3 rows leaves 2 rows and selects index 1.
            // When the list ends up empty, Count - 1 is -1, so nothing is selected.
            if (removingIndex <= ParameterList.Items.Count - 1)
            {
                ParameterList.SelectedIndex = removingIndex;
            }
            else
            {
                ParameterList.SelectedIndex = ParameterList.Items.Count - 1;
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Make sure that everything is committed:
            String calculationString = ObjectNameTB.Text;
            // Parameter slots are already written by inline saves and the calc button, so only the
            // two text boxes are copied here.
            mModel.SetCalcString(nameCalcPos, ref calculationString);
            calculationString = FunctionTB.Text;
            mModel.SetCalcString(funcCalcPos, ref calculationString);
            this.DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Only sets the flag; this handler does not close the window itself.
            isCanceled = true;
        }

        private void PreviewMouseUpHandler(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Determine that we're proceeding to another control (i.e., tab stop).
            if (Keyboard.FocusedElement != null && Keyboard.FocusedElement != IDCANCEL)
            {
                // Validation is skipped when focus is on Cancel, so leaving through Cancel does
                // not validate.
                FMUtils.CheckAndValidateCalcTextBoxes(this, mModel, false);
            }
        }

        private void PreviewKeyUpHandler(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Determine that we are proceeding to another control (i.e., tab stop).
            if (e.Key == System.Windows.Input.Key.Tab && Keyboard.FocusedElement != null)
            {
                // Runs only when the released key is Tab.
                FMUtils.CheckAndValidateCalcTextBoxes(this, mModel, false);
            }
        }

        private void UpdateParameterEditBoxFromSelection()
        {
            stopRefreshControls = true;

            stopRefreshControls = false;
        }

        private void UpdateParameterListFromEditBox()
        {
            ListViewData item = (ListViewData)ParameterList.SelectedItem;
            if (item == null)
            {
                return;
            }

            if (stopRefreshControls)
            {
                return;
            }
        }

        private void ParameterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isParamSelectionChanging)
                return;

            isParamSelectionChanging = true;
            foreach (ListViewData removedItem in e.RemovedItems)
            {
                if (ParameterList.ItemContainerGenerator.ContainerFromItem(removedItem) is ListViewItem container)
                {
                    var control = WindowsUI.Common.Helper.FindVisualChild<FMInlineEditableTextBox>(container);
                    // Rows losing selection leave edit mode. If an editor is still editing
                    // afterwards, the selection is put back on its row.
                    control.IsEditing = false;
                    if (control.IsEditing)
                    {
                        ParameterList.SelectedItem = removedItem;
                    }
                }
            }

            foreach (ListViewData newItem in e.AddedItems)
            {
                if (ParameterList.ItemContainerGenerator.ContainerFromItem(newItem) is ListViewItem container)
                {
                    var control = WindowsUI.Common.Helper.FindVisualChild<FMInlineEditableTextBox>(container);
                    if (control != null)
                    {
                        // Rows gaining selection have their editor's click time updated.
                        control.UpdateClickTime(true);
                    }
                }
            }

            // The Remove button is enabled exactly when a row is selected.
            ParameterRemoveButton.IsEnabled = ParameterList.SelectedIndex != -1;
            isParamSelectionChanging = false;
        }

        private void ParameterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateParameterListFromEditBox();
        }

        // Parameter list re-ordering

        private void ParameterList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseStartPoint = e.GetPosition(null);
        }

        private void ParameterList_MouseMove(object sender, MouseEventArgs e)
        {
            // Hover is cleared on every row, then set only on the row under the pointer when the
            // left button is up, so no row shows hover while pressing or dragging.
            foreach (ListViewData lvd in ParameterList.Items)
            {
                lvd.Hovered = false;
                lvd.NotifyPropertyChanged("Hovered");
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                var lbi = WindowsUI.Common.Helper.FindVisualAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (lbi != null)
                {
                    ListViewData data = lbi.Content as ListViewData;
                    data.Hovered = true;
                    data.NotifyPropertyChanged("Hovered");
                }
            }
        }

        private void ParameterList_DragOver(object sender, DragEventArgs e)
        {
            if (isDragging)
            {
                var existingLbi = WindowsUI.Common.Helper.FindVisualAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(ParameterList);
                if (existingLbi != null)
                {
                    Point position = e.GetPosition(existingLbi);
                    // The line goes below the row when the pointer is in its lower half. For
                    // example, with a row height of 20 and pointer y 12, isBottom is true.
                    bool isBottom = position.Y > existingLbi.ActualHeight / 2;

                    if (insertionAdorner != null)
                    {
                        // The adorner is recreated only when the target row or the target half
                        // changes. Off any row, the line is removed.
                        if (insertionAdorner.AdornedElement != existingLbi || insertionAdorner.IsInsertionLineOnBottom != isBottom)
                        {
                            RemoveAdorner(adornerLayer);
                        }
                    }

                    if (insertionAdorner == null)
                    {
                        insertionAdorner = new FMInsertionAdorner(existingLbi, isBottom);
                        adornerLayer.Add(insertionAdorner);
                    }
                }
                else
                {
                    RemoveAdorner(adornerLayer);
                }
            }
        }

        private void ParameterList_Drop(object sender, DragEventArgs e)
        {
            // Reads back the dragged row object stored under the same format name in
            // PreviewMouseMove.
            if (e.Data.GetDataPresent("DraggedScriptParameterIndex"))
            {
                // Draged row
                ListViewData dragedData = e.Data.GetData("DraggedScriptParameterIndex") as ListViewData;

                // Drop row
                var dropLbi = WindowsUI.Common.Helper.FindVisualAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (dropLbi != null)
                {
                    Point position = e.GetPosition(dropLbi);
                    // dropRow is a 0-based insertion position: the row's own index, plus 1 for its
                    // lower half. For example, dropping on the lower half of Row 2 gives 2,
                    // meaning before the third parameter.
                    int dropRow = (dropLbi.Content as ListViewData).Row - 1;
                    bool isBottom = position.Y > dropLbi.ActualHeight / 2;
                    if (isBottom)
                    {
                        dropRow += 1;
                    }

                    int[] draggedRows = new int[] { dragedData.Row - 1 };
                    mModel.ReorderParamsBefore(draggedRows, dropRow);

                    // Reload:
                    LoadParameterList();
                }
            }
            // Cleared whether or not the drop carried a row.
            isDragging = false;
        }

        private void ParameterCalcButton_Click(object sender, RoutedEventArgs e)
        {
            // The slot comes from the row whose button was clicked. The current text seeds the
            // dialog, and the slot is written and the list reloaded only if the user accepts.
            ListViewData data = WindowsUI.Common.Helper.FindVisualAncestor<ListViewItem>((DependencyObject)e.OriginalSource).Content as ListViewData;
            string calculationString = "";
            int index = data.Row - 1 + startOfParamCalPos;
            mModel.GetCalcString(index, ref calculationString);
            if (mModel.SpecifyCalcString(index, ref calculationString))
            {
                mModel.SetCalcString(index, ref calculationString);
                LoadParameterList();
            }
        }

        private void FMInlineEditableTextBox_SaveExecuted(object sender, EventArgs e)
        {
            // Returns while cancelling or closing, so a late save neither validates nor writes.
            if (isCanceled)
                return;
            ListViewItem container = WindowsUI.Common.Helper.FindVisualAncestor<ListViewItem>(sender as DependencyObject);
            if (container != null)
            {
                FMInlineEditableTextBox editbox = sender as FMInlineEditableTextBox;
                ListViewData data = container.Content as ListViewData;
                // For example, Row 2 in the LLM prompt layout maps to slot 2 - 1 + 30 = 31.
                int index = data.Row - 1 + startOfParamCalPos;
                int start = 0;
                int end = 0;
                string calculationString = editbox.Text;
                // On failure the model reports the offending range as start and end offsets, which
                // is selected in the still-open editor so the user can correct it.
                if (mModel.ValidateCalcString(index, ref calculationString, ref start, ref end))
                {
                    mModel.SetCalcString(index, ref calculationString);
                    // Updates the row in place instead of reloading, so the row and its editor
                    // stay as they are.
                    data.Parameter = calculationString;
                    data.NotifyPropertyChanged("Parameter");
                    editbox.IsEditing = false;
                    isInlineEditing = false;
                }
                else
                {
                    // The editor stays open and isInlineEditing stays true, so dragging remains
                    // blocked until the text is fixed or reverted.
                    editbox.IsEditing = true;
                    editbox.Focus();
                    editbox.Select(start, end - start);
                }
            }
        }

        private void FMInlineEditableTextBox_RevertExecuted(object sender, EventArgs e)
        {
            ListViewItem container = WindowsUI.Common.Helper.FindVisualAncestor<ListViewItem>(sender as DependencyObject);
            if (container != null)
            {
                ListViewData data = container.Content as ListViewData;
                (sender as TextBox).Text = data.Parameter;
            }
            isInlineEditing = false;
        }

        private void RemoveAdorner(AdornerLayer adornerLayer)
        {
            // Does nothing when no line is shown, so callers do not need to check first.
            if (insertionAdorner != null)
            {
                adornerLayer.Remove(insertionAdorner);
                insertionAdorner = null;
            }
        }

        private void ParameterList_PreviewMouseMove(object sender, MouseEventArgs e)
        {

            Point mousePos = e.GetPosition(null);
            Vector diff = mouseStartPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed && !isInlineEditing)
            {
                // A drag starts only after the pointer moves past the system minimum on either
                // axis. For example, with a minimum of 4 and a move from x 100 to x 105, |diff.X|
                // is 5 and the drag begins.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Get the dragged ListViewItem
                    ListViewItem lbi = WindowsUI.Common.Helper.FindVisualAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                    if (lbi != null)
                    {
                        // Initialize the drag & drop operation
                        ListViewData dragData = lbi.Content as ListViewData;
                        // The row's data object itself is the payload that Drop reads back.
                        DataObject dragDataObj = new DataObject("DraggedScriptParameterIndex", dragData);
                        isDragging = true;
                        DragDrop.DoDragDrop(lbi, dragDataObj, DragDropEffects.Move);
                    }
                }
            }
        }

        private void FMInlineEditableTextBox_EditExecuted(object sender, EventArgs e)
        {
            // Marks editing so that PreviewMouseMove does not start a drag from inside the editor.
            isInlineEditing = true;
        }

        private void ParameterList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete or Backspace removes the selected row, and the key is marked handled.
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                DoRemoveParameter(sender, e);
                e.Handled = true;
            }
        }

        private void FMWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Enter key doesn't trigger PreviewMouseUpHandler when IDCANCEL button is focused
            // Add code to handle IDCANCEL button case
            if (e.Source == IDCANCEL)
            { 
                // Set at press time, so an inline save raised later returns early instead of
                // validating.
                isCanceled = true;
            }
        }

        private void ParameterList_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clears hover on every row when the pointer leaves the list.
            foreach (ListViewData lvd in ParameterList.Items)
            {
                lvd.Hovered = false;
                lvd.NotifyPropertyChanged("Hovered");
            }
        }

        private void ParameterList_PreviewDragOver(object sender, DragEventArgs e)
        {
            Point dropPos = e.GetPosition(ParameterList);
            ScrollViewer scrollViewer = WindowsUI.Common.Helper.FindVisualChild<ScrollViewer>(ParameterList);
            double scrollStep = 3;
            double detectZone = 10;
            // Auto-scrolls by 3 per event while the pointer is within 10 of the top or bottom. For
            // example, with ActualHeight 200 and pointer y 195, 195 > 190, so the list scrolls
            // down 3.
            if (dropPos.Y < detectZone)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollStep);
            }
            else if (dropPos.Y > ParameterList.ActualHeight - detectZone)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollStep);
            }
        }

        private void ParameterList_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // Removes the insertion line when an active drag leaves the list.
            if (isDragging)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(ParameterList);
                RemoveAdorner(adornerLayer);
            }
        }
    }
}
