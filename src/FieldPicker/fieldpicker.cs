/*
 * Shows the tables and fields of the model behind IFieldPickerManagedModel in a WPF control. Users
 * can pick a table, select, filter, rename, retype, create and delete fields, reorder them by
 * dragging inside the list, and drag them out as a custom payload. The control also edits drag
 * preferences. SetModel has to run first: NotifyWindowChange pulls names from the model into
 * TableNames and TableFields, which back TablePopup and the Fields ListView, and most user actions
 * call the model and then rebuild those collections. Handlers coordinate through shared flags:
 * delayUpdate and updating suppress refreshes, isClickDelayed links mouse-down, move and up, and
 * isDragging with the insertion adorner links MouseMove, DragOver and Drop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using WindowsUI.Common;
using WindowsUI.LayoutObjectTree;

namespace WindowsUI.FieldPicker
{
    public partial class FieldPicker : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Set by SetModel and cleared by Disconnect. FieldPicker_Loaded, Search_TextChanged and
        /// getters such as IsEditable test it for null. The other handlers use it directly and
        /// expect SetModel to have run.
        /// </summary>
        private IFieldPickerManagedModel managedModel;
        /// <summary>
        /// Rows shown by Fields, exposed as FieldRows and rebuilt by PopulateTableFields. Its
        /// default collection view carries the search filter. Fields_Drop indexes this collection
        /// with a row index from the view, and the two only line up while no search text is set.
        /// </summary>
        private ObservableCollection<FieldRow> TableFields = new ObservableCollection<FieldRow>();
        /// <summary>
        /// One entry per table from the model. TablePopup_SelectionChanged treats the last entry as
        /// a command rather than a table.
        /// </summary>
        private ObservableCollection<TableNameEntry> TableNames = new ObservableCollection<TableNameEntry>();
        /// <summary>
        /// True from FieldNameTextBox_EditExecuted until Save or Revert. Meanwhile
        /// NotifyWindowChange returns at once, so rows are not rebuilt under the open editor.
        /// CreateNewField clears it and runs the held-back refresh.
        /// </summary>
        private bool delayUpdate = false;
        /// <summary>
        /// True only inside NotifyWindowChange, so TablePopup_SelectionChanged ignores selection
        /// changes caused by repopulating TableNames.
        /// </summary>
        private bool updating = false;
        /// <summary>
        /// Row made by CreateNewField whose container does not exist yet.
        /// ItemContainerGenerator_StatusChanged selects it, starts inline editing and resets this
        /// to null, so that happens once.
        /// </summary>
        private FieldRow newField = null;
        /// <summary>
        /// Insertion-line adorner shown during an internal drag. Its rowIndex is the insertion
        /// index Fields_Drop uses; RemoveDragLeaveHandler takes it off again.
        /// </summary>
        private ListViewInsertionAdorner visualFeedBackOnDrag = null;
        /// <summary>
        /// True only while DoDragDrop, started in Fields_MouseMove, is running. Fields_DragOver
        /// draws the insertion line only for drags that began in this list.
        /// </summary>
        private bool isDragging = false;
        /// <summary>
        /// Top margin in device-independent units, given to the first row container only.
        /// </summary>
        private const double TopOfFirstElementMargin = 3;
        private const double AnimationDuration = 0.2;
        private bool isSearchVisible = false;
        /// <summary>
        /// Set when ListViewItem_PreviewMouseDown swallows a press, cleared when Fields_MouseMove
        /// starts a drag. ListViewItem_MouseLeftButtonUp replays the press only while it is still
        /// set.
        /// </summary>
        private bool isClickDelayed = false;
        /// <summary>
        /// Lazily filled by the FieldTypes getter; nothing in this class clears it.
        /// </summary>
        private string[] fieldTypes;
        /// <summary>
        /// Backing fields for FieldControlPlacement and FieldLabelPlacement, loaded from the model
        /// by RefreshDragPreferences.
        /// </summary>
        private FieldPlacement fieldControlPlacement;
        private LabelPlacement labelPlacement;
        /// <summary>
        /// Lazily filled by the ControlStyles getter and searched by UpdateControlStyleItems.
        /// </summary>
        private ControlStyle[] controlStyles;

        /// <summary>
        /// Raised with literal property names, so the bound XAML re-reads getters such as
        /// IsEditable, FieldNameColumnWidth or IsSearchVisible.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared by all instances, each lasting 0.2 s. Show/Hide scale the search box horizontally
        /// between 0 and 1. The fades move opacity between 0.5 and 1, so the de-emphasised control
        /// stays half visible.
        /// </summary>
        private static readonly DoubleAnimation ShowSearchAnimation = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(AnimationDuration));
        private static readonly DoubleAnimation HideSearchAnimation = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(AnimationDuration));
        private static readonly DoubleAnimation FadeInAnimation = new DoubleAnimation(0.5, 1, TimeSpan.FromSeconds(AnimationDuration));
        private static readonly DoubleAnimation FadeOutAnimation = new DoubleAnimation(1, 0.5, TimeSpan.FromSeconds(AnimationDuration));

        /// <summary>
        /// Rename command is exposed as a static object so that it can be be bound from its Source object to its target Command.
        /// </summary>
        public static readonly RoutedUICommand Rename = new RoutedUICommand("Rename", "Rename", typeof(FieldPicker),                          
            new InputGestureCollection(new ObservableCollection<InputGesture>() { new KeyGesture(Key.Enter), new KeyGesture(Key.Return) })
            );

        /// <summary>
        /// public constructor
        /// </summary>
        public FieldPicker()
        {
            InitializeComponent();
            // Per-row styling and event wiring can only happen once the ListView has generated row
            // containers, so it is hooked to the generator's status changes.
            Fields.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
        }

        /// <summary>
        /// FieldPicker was shown on window (Tab was clicked). 
        /// </summary>
        private void FieldPicker_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire while the control is not visible; the tab selection is reported only
            // when a model is set and the control is shown.
            if (managedModel != null && IsVisible)
            {
                managedModel.FieldPickerTabSelected();
            }
        }

        /// <summary>
        /// Assigns the model (actual data) that is to be displayed by this control
        /// </summary>
        public void SetModel(IFieldPickerManagedModel model)
        {
            // The model is stored before NotifyWindowChange, which reads it.
            // RefreshDragPreferences runs after, so the field list and the drag preference
            // controls both reflect the new model.
            managedModel = model;
            NotifyWindowChange();
            RefreshDragPreferences();
        }

        /// <summary>
        /// Remove the model. 
        /// </summary>
        public void Disconnect()
        {
            managedModel = null;
        }

        /// <summary>
        /// We only want to update once if we are doing a battery of changes. Delay the update until we know we are done.
        /// </summary>
        public void NotifyWindowChange()
        {
            // A skipped call is not queued; only CreateNewField re-runs it after a rename.
            if (delayUpdate) return;
            // Table names are filled under updating so the TablePopup selection set in
            // PopulateTableNames is not taken as a user choice.
            updating = true;
            PopulateTableNames();
            PopulateTableFields();
            UpdateButtons();
            updating = false;
        }

        /// <summary>
        /// Announces IsEditable so bound buttons re-query the model through the getter.
        /// </summary>
        private void UpdateButtons()
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsEditable"));
        }

        /// <summary>
        /// names and isEnabled are parallel arrays; index i of both forms one entry. The selected
        /// index comes from the model after the list is filled.
        /// </summary>
        private void PopulateTableNames()
        {
            TableNames.Clear();
            string[] names;
            bool[] isEnabled;
            managedModel.GetListOfTables(out names, out isEnabled);
            for (int i = 0; i < names.Length; i++)
            {
                TableNames.Add(new TableNameEntry(names[i], isEnabled[i]));
            }

            TablePopup.SelectedIndex = managedModel.GetSelectedTableIndex();
        }

        private void PopulateTableFields()
        {
            // Detached so that clearing and re-selecting rows does not reach
            // Fields_SelectionChanged, which would call ClearFieldsSelected and wipe the model's
            // selection before PopulateSelection reads it back.
            Fields.SelectionChanged -= new SelectionChangedEventHandler(Fields_SelectionChanged);

            // Unhooks the per-row handlers from containers that currently exist;
            // ItemContainerGenerator_StatusChanged hooks them on containers whose Tag is still
            // null.
            for (int i = 0; i < Fields.Items.Count; i++)
            {
                ListViewItem item = Fields.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (item != null)
                {
                    item.Selected -= new RoutedEventHandler(NewItem_Selected);
                    item.Unselected -= new RoutedEventHandler(NewItem_Unselected);
                    item.MouseEnter -= new MouseEventHandler(NewItem_MouseEnter);
                    item.MouseLeave -= new MouseEventHandler(NewItem_MouseLeave);
                }
            }

            TableFields.Clear();

            string[] names;
            string[] types;
            managedModel.GetListOfFields(out names, out types);

            // Hides the placeholder text when the table has at least one field and shows it when
            // it has none.
            SetDefaultTextVisible(names.Count() > 0);

            for (int i = 0; i < names.Length; i++)
            {
                // names and types are parallel arrays, one row per index.
                TableFields.Add(new FieldRow(managedModel, names[i], types[i]));
            }
            // This is the unfiltered total; Search_TextChanged recomputes it for the filtered
            // view.
            Search.ResultCount = TableFields.Count;
            // Runs while SelectionChanged is still detached, so the model's selection is copied
            // into the list without echoing back to the model.
            PopulateSelection();

            Fields.SelectionChanged += new SelectionChangedEventHandler(Fields_SelectionChanged);
        }

        private void PopulateSelection()
        {
            // In Single mode SelectedItems cannot hold several rows, so the model's selection is
            // not mirrored.
            if (Fields.SelectionMode == SelectionMode.Single) return;

            Fields.SelectedItems.Clear();
            FieldRow scrollTo = null;
            // Fields.Items honours the search filter, so hidden rows are never selected. scrollTo
            // ends as the last selected visible row.
            foreach (FieldRow fieldRow in Fields.Items)
            {
                if (managedModel.KeyInSelected(fieldRow.fieldName))
                {
                    Fields.SelectedItems.Add(fieldRow);
                    scrollTo = fieldRow;
                }
            }
            // if no scroll index is given, the easiest way to make sure my scrolling request succeeds is to wrap it in a try/catch.
            if (scrollTo != null)
            {
                try
                {
                    Fields.ScrollIntoView(scrollTo);
                }
                catch (InvalidOperationException) { }
            }
        }

        private void UpdateSelection()
        {
            // Only does work while a filter is set. Example: fields "Name" and "Date", search
            // "na": "Date" fails the filter and is removed from the model's selection, so hidden
            // rows cannot be acted on.
            System.ComponentModel.ICollectionView collectionView = CollectionViewSource.GetDefaultView(TableFields);
            if (collectionView.Filter == null)
            {
                return;
            }

            for (int ctr = 0; ctr < TableFields.Count; ctr++)
            {
                if (!collectionView.Filter(TableFields[ctr]))
                {
                    var remove = TableFields[ctr];
                    managedModel.RemoveFieldSelected(remove.fieldName);
                }
            }
        }
        /// <summary>
        /// Returns null when nothing is selected or the selected row has no generated container.
        /// </summary>
        private ListViewItem Fields_CurrentlySelectedListViewItem()
        {
            int currentlySelectedIndex = Fields.SelectedIndex;
            if (currentlySelectedIndex < 0) return null;
            return (Fields.ItemContainerGenerator.ContainerFromIndex(currentlySelectedIndex) as ListViewItem);
        }
        /// <summary>
        /// Every change rebuilds the model's selection from scratch, in the order of
        /// Fields.SelectedItems.
        /// </summary>
        private void Fields_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            managedModel.ClearFieldsSelected();
            foreach (FieldRow fieldRow in Fields.SelectedItems)
            {
                managedModel.AddFieldSelected(fieldRow.fieldName);
            }

        }
        
        /// <summary>
        /// Three cases: the last entry opens database management, a disabled entry is rejected, and
        /// any other entry switches the model's table and reloads the fields.
        /// </summary>
        private void TablePopup_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // -1 appears while TableNames is cleared. updating covers repopulation from
            // NotifyWindowChange; both must not reach the model.
            if (TablePopup.SelectedIndex == -1 || updating)
            {
                return;
            }
            else if (TablePopup.SelectedIndex == TablePopup.Items.Count - 1)
            {
                // Unsubscribe, otherwise resetting the selection fires this handler again and loops
                TablePopup.SelectionChanged -= new SelectionChangedEventHandler(TablePopup_SelectionChanged);
                // we must reset the selection because the operation may be cancelled
                TablePopup.SelectedIndex = managedModel.GetSelectedTableIndex();
                // Re-subscribed before LaunchManageDB, so the handler is live for whatever the
                // launched operation changes.
                TablePopup.SelectionChanged += new SelectionChangedEventHandler(TablePopup_SelectionChanged);
                managedModel.LaunchManageDB();
                return;
            }
            else if (e.AddedItems.Count > 0 && !(e.AddedItems[0] as TableNameEntry).isItemEnabled && e.RemovedItems.Count > 0)
            {
                // A disabled table is refused by putting the previous item back, with the handler
                // detached so the restore does not re-enter this method or touch the model.
                TablePopup.SelectionChanged -= new SelectionChangedEventHandler(TablePopup_SelectionChanged);
                TablePopup.SelectedItem = e.RemovedItems[0];
                TablePopup.SelectionChanged += new SelectionChangedEventHandler(TablePopup_SelectionChanged);
                e.Handled = true;
                return;
            }
            else
            {
                // The model takes the table by its position in TableNames, then fields and
                // IsEditable are refreshed for it.
                managedModel.UpdateSelectedTable(TablePopup.SelectedIndex);
                PopulateTableFields();
                UpdateButtons();
            }
        }

        private void TablePopup_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ComboBox combo = sender as ComboBox;

            // Don't allow Space to toggle open/close the popup - there isn't anything else to interact with.
            if (e.Key == Key.Space)
            {
                // Space only ever opens the drop-down and never closes it; the key is consumed
                // either way.
                if (!combo.IsDropDownOpen)
                {
                    combo.IsDropDownOpen = true;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts a drag of the selected fields. The payload carries the model's XML plus
        /// drag-image size, and the row list for internal reordering.
        /// </summary>
        private void Fields_MouseMove(object sender, MouseEventArgs e)
        {
            if (!managedModel.CanEditLayout())
                return;
            // While renaming, a pressed mouse move belongs to the inline text box, for example to
            // select text.
            if (e.LeftButton == MouseButtonState.Pressed && !IsRenaming)
            {
                // Both are filled in list order, which gives ascending row positions.
                List<FieldRow> selectedFieldRows = new List<FieldRow>();
                List<string> selectedFieldNames = new List<string>();

                // Built from the model's selection rather than Fields.SelectedItems; rows outside
                // the filtered view are not included.
                foreach (FieldRow item in Fields.Items)
                {
                    if (managedModel.KeyInSelected(item.fieldName))
                    {
                        selectedFieldRows.Add(item);
                        selectedFieldNames.Add(item.fieldName);
                    }
                }

                // GetClickedFieldIndex returns Items.Count for empty space below the last row, and
                // this check rejects it, so a drag must start on a row.
                int index = GetClickedFieldIndex(e.GetPosition);
                if (index < 0 || index >= Fields.Items.Count || managedModel.FieldsSelectedCount() == 0)
                {
                    return;
                }
                // if an unselected field was clicked on, do not allow drag and drop
                if (selectedFieldRows.Count == 1 && index != Fields.SelectedIndex)
                {
                    return;
                }

                // A drag is starting, so the swallowed press must not be replayed on mouse-up.
                isClickDelayed = false;

                // give a little preview on what we are trying to move.
                string[] fieldNameArray = selectedFieldNames.ToArray();
                string dragDropXmlString;
                // The model fills dragDropXmlString with the XML that describes the dragged
                // fields.
                managedModel.GenerateDragDropXML(out fieldNameArray, out dragDropXmlString);

                // Payload layout: the model's size header for the byte length, then the UTF-8
                // bytes. Example: 120 bytes of XML are written as GetSizeHeader(120) followed by
                // those 120 bytes.
                byte[] dragDropData = System.Text.Encoding.UTF8.GetBytes(dragDropXmlString);
                byte[] sizeHeader = managedModel.GetSizeHeader(dragDropData.Length);
                using (System.IO.MemoryStream dragDropStream = new System.IO.MemoryStream())
                {
                    dragDropStream.Write(sizeHeader, 0, sizeHeader.Length);
                    dragDropStream.Write(dragDropData, 0, dragDropData.Length);

                    // Width and height as two 4-byte floats give an 8-byte array, preceded by the
                    // header for length 8.
                    float[] dragImageSize = new float[2] { managedModel.DragImageWidth(), managedModel.DragImageHeight() };
                    var byteArray = new byte[dragImageSize.Length * 4];
                    var imgSizeHeader = managedModel.GetSizeHeader(byteArray.Length);
                    // BlockCopy copies the raw float bytes in the machine's byte order.
                    Buffer.BlockCopy(dragImageSize, 0, byteArray, 0, byteArray.Length);

                    using (System.IO.MemoryStream imgSizeStream = new System.IO.MemoryStream())
                    {
                        imgSizeStream.Write(imgSizeHeader, 0, imgSizeHeader.Length);
                        imgSizeStream.Write(byteArray, 0, byteArray.Length);

                        // Two streams go under custom format names, and the row list is stored
                        // under its type name. Fields_Drop reads it back with
                        // typeof(List<FieldRow>).
                        DataObject data = new DataObject();
                        data.SetData("Mac-XML2", dragDropStream, false);
                        data.SetData("Mac-XMLD", imgSizeStream, false);
                        data.SetData(selectedFieldRows.GetType(), selectedFieldRows);
        
                        // remove ListView mousemove handler until we are finished.
                        Fields.MouseMove -= new MouseEventHandler(Fields_MouseMove);

                        // Hit testing on the list's ScrollViewer is switched off for the duration
                        // of the drag and restored afterwards.
                        ChangeScrollViewHitTest(false);
                        isDragging = true;
                        // DoDragDrop blocks until the drop completes or is cancelled, so
                        // isDragging and the hit-test change span the whole drag. Only Copy is
                        // offered as an effect.
                        DragDrop.DoDragDrop(Fields, data, DragDropEffects.Copy);
                        isDragging = false;
                        ChangeScrollViewHitTest(true);
                        // restore the handler.
                        Fields.MouseMove += new MouseEventHandler(Fields_MouseMove);
                    }
                }
                // just in case it's there, remove this. If not, it's no big deal.
                RemoveDragLeaveHandler();
            }
        }

        /// <summary>
        /// Uses the first ScrollViewer found inside Fields; if there is none, nothing changes.
        /// </summary>
        private void ChangeScrollViewHitTest(bool enable)
        {
            var scrollViewer = FMUtils.FindVisualChild<ScrollViewer>(Fields);
            if (scrollViewer != null)
            {
                scrollViewer.IsHitTestVisible = enable;
            }
        }

        /// <summary>
        /// Takes the insertion adorner off the list. Any exception is swallowed, in which case
        /// visualFeedBackOnDrag keeps its value.
        /// </summary>
        private void RemoveDragLeaveHandler()
        {
            try
            {
                if (visualFeedBackOnDrag != null)
                {
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(Fields);
                    layer.Remove(visualFeedBackOnDrag);
                    visualFeedBackOnDrag = null;                    
                }
            }
            catch { }
        }
        /// <summary>
        /// Auto-scrolls for any drag, then positions the insertion line for internal drags.
        /// </summary>
        private void Fields_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            ListView lv = sender as ListView;
            ScrollViewer view = FMUtils.FindVisualChild<ScrollViewer>(Fields);
            // Within 10 units of the top or bottom edge, each DragOver event scrolls by 3 units.
            // Example: in a list 200 high, a pointer at Y 195 is above 190, so the view scrolls
            // down 3.
            double autoScrollRange = 10;
            double draggedHeight = e.GetPosition(lv).Y;
            double verticalOffset = 3;
            if (draggedHeight < autoScrollRange)
            {
                view.ScrollToVerticalOffset(view.VerticalOffset - verticalOffset);
            }
            else if (draggedHeight > lv.ActualHeight - autoScrollRange)
            {
                view.ScrollToVerticalOffset(view.VerticalOffset + verticalOffset);
            }

            // The insertion line is shown only for drags started here, with no search text, and
            // when the model allows field editing.
            if (!isDragging || Search.Text.Length != 0)
            {
                return;
            }
            else if (!managedModel.CanCreateOrEditField())
            {
                return;
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(Fields);
            
            Point pos = e.GetPosition(Fields);
            ListViewItem currentItem;
            ListViewItem targetItem = null;
            Point currentPoint = new Point();
            int elementTolerance = 10;
            int dragToIndex = -1;

            // The line always starts at the left edge; only Y is taken from the target row.
            pos.X = 0;

            // Looks for a generated row whose top edge is within 10 units of the pointer, that is
            // a Y near 0 relative to the row. A later match overrides an earlier one, and rows
            // without containers are skipped.
            for (int i = 0; i < Fields.Items.Count; i++)
            {
                currentItem = Fields.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (currentItem == null)
                {
                    continue;
                }
                else
                {
                    Rect bounds = VisualTreeHelper.GetDescendantBounds(currentItem);
                    currentPoint = e.GetPosition(currentItem);
                    if (Math.Abs(currentPoint.Y) <= elementTolerance)
                    {
                        dragToIndex = i;
                        targetItem = currentItem;
                    }
                }
            }

            // With no top edge nearby, the pointer is tested against the end of the list, and the
            // index becomes Items.Count, meaning after the last row.
            if (targetItem == null)
            {
                targetItem = Fields.ItemContainerGenerator.ContainerFromIndex(Fields.Items.Count - 1) as ListViewItem;
                dragToIndex = Fields.Items.Count;
                if (targetItem == null)
                {
                    return;
                }
                else
                {
                    // most faults on drag and drop occurring from hitting a wall (or the edge of the list.)
                    // A wall occurs a when we hover over the edge of the list              
                    currentPoint = e.GetPosition(targetItem);
                    // Accepted only near or below the last row's bottom. Example: last row 20
                    // high, pointer at Y 12 in it: 12 ≥ 10, so the line goes at its bottom. At Y 5
                    // it returns, and the adorner keeps its previous index.
                    if (currentPoint.Y >= targetItem.ActualHeight - elementTolerance)
                    {
                        currentPoint = targetItem.TranslatePoint(new Point(0, 0), Fields);
                        currentPoint.Y += targetItem.ActualHeight;                    
                    }
                    else
                    {
                        return;
                    }
                }
            } 
            else
            {
                // Converts the target row's top-left corner into Fields coordinates so the adorner
                // draws on that row's top edge.
                currentPoint = targetItem.TranslatePoint(new Point(0, 0), Fields);
            }

            pos.Y = currentPoint.Y;

            // Created on the first qualifying DragOver and reused until RemoveDragLeaveHandler.
            if (visualFeedBackOnDrag == null)
            {
                visualFeedBackOnDrag = new ListViewInsertionAdorner(Fields);
                layer.Add(visualFeedBackOnDrag);
            }

            // Redraws only when the insertion index changes, not on every pointer move.
            if (visualFeedBackOnDrag.rowIndex != dragToIndex)
            {
                visualFeedBackOnDrag.currentPoint = pos;
                visualFeedBackOnDrag.rowIndex = dragToIndex;   
                layer.Update();
            }
        }

        private void Fields_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Only drops carrying the XML stream are handled. A drop is also refused while search
            // text is set, since filtered positions differ from TableFields positions, and when
            // DragOver never produced an insertion index.
            if (!e.Data.GetDataPresent("Mac-XML2"))
            {
                return;
            }
            else if (Search.Text.Length != 0)
            {
                return;
            }
            else if (visualFeedBackOnDrag == null)
            {
                return;
            }

            // The row list Fields_MouseMove put in the data object.
            List<FieldRow> movingFields = e.Data.GetData(typeof(List<FieldRow>)) as List<FieldRow>;
            int targetIndex = visualFeedBackOnDrag.rowIndex;

            // Valid insertion indexes run from 0 to Items.Count inclusive; Items.Count means after
            // the last row.
            if (targetIndex < 0 || targetIndex > Fields.Items.Count)
            {
                return;
            }

            FieldRow clickedItem = null;
            // Dropping in front of one of the moved rows is treated as no move.
            if (targetIndex < Fields.Items.Count)
            {
                clickedItem = TableFields[targetIndex];
                if (movingFields.Contains(clickedItem))
                {
                    return;
                }
            }

            // Positions are ascending because Fields_MouseMove built the list in list order.
            List<int> currentPositions = new List<int>();
            for (int i = 0; i < movingFields.Count; i++)
            {
                currentPositions.Add(TableFields.IndexOf(movingFields[i]));
            }

            // counter counts, as a negative number, the fields already taken from above the
            // target; each such move shifts later rows up by one. Example: rows 0–4, moving 1 and
            // 3 to 5 calls Reorder(1,4) and then Reorder(2,4). Moving 3 and 4 to 1 calls
            // Reorder(3,1) and then Reorder(4,2).
            int index = targetIndex;
            int counter = 0;

            bool resultOK = true;
            // The loop stops at the first Reorder that returns false; moves already made stay.
            for (int i = 0; i < movingFields.Count && resultOK; i++)
            {
                int start = currentPositions[i];
                int end = start;

                if (end < (index + counter))
                {
                    end = start + counter;
                    counter--;
                }

                if (end != (index + counter))
                {
                    resultOK = managedModel.Reorder(end, index + counter);
                }
                index++;
            }

            // The list is always rebuilt from the model, so the display matches whatever reorders
            // succeeded.
            PopulateTableFields();
        }

        /// <summary>
        /// Case-insensitive ordinal substring test: "Date" passes for "AT". An empty search passes
        /// every row, since IndexOf of an empty string returns 0.
        /// </summary>
        private bool TableFieldsFilter(object item)
        {
            return (item as FieldRow).fieldName.IndexOf(Search.Text, StringComparison.OrdinalIgnoreCase) >= 0 ;
        }

        /// <summary>
        /// This doesn't change the selection. 
        /// It just returns the index of the row that lies under the given position.
        /// </summary>
        private int GetClickedFieldIndex(GetPositionDelegate position)
        {
            // Returns -1 when no generated row contains the point, and Items.Count when the point
            // is below the last row.
            int selected = -1;
            int matchedRow = -1;
            for (int i = 0; i < Fields.Items.Count; i++)
            {
                ListViewItem currentItem = Fields.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (currentItem != null)
                {
                    Rect bounds = VisualTreeHelper.GetDescendantBounds(currentItem);
                    Point currentPoint = position(currentItem);
                    bool isLastRow = i == Fields.Items.Count - 1;
                    // Stops at the first row whose bounds contain the point, measured relative to
                    // that row.
                    if (bounds.Contains(currentPoint))
                    {
                        matchedRow = i;
                        break;
                    }
                    // special case. user may have clicked on empty space after last row.
                    else if (isLastRow && bounds.Bottom < currentPoint.Y)
                    {
                        return (i + 1); 
                    }                  
                }
            }

            // The matched row is mapped to the first item with the same fieldName, so for
            // duplicate names the earlier index wins.
            if (matchedRow != -1)
            {
                int finalIndex = 0;
                FieldRow marked = Fields.Items[matchedRow] as FieldRow;
                foreach (FieldRow item in Fields.Items)
                {
                    if (marked.fieldName == item.fieldName)
                    {
                        selected = finalIndex;
                        break;
                    }
                    finalIndex++;
                }
            }
            return selected;
        }

        /// <summary>
        /// A left click on the sort button opens its context menu.
        /// </summary>
        private void OnSortButtonClicked(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button.ContextMenu != null)
            {
                button.ContextMenu.IsOpen = true;
            }
        }

        private void OnCreationOrderClicked(object sender, RoutedEventArgs e)
        {
            // Sort codes 1 to 4 are sent by these four handlers. SortMenu_Opened relies on them
            // matching menu positions 0 to 3.
            managedModel.SetSortOrder(1);
            PopulateTableFields();
        }

        private void OnFieldNameClicked(object sender, RoutedEventArgs e)
        {
            managedModel.SetSortOrder(2);
            PopulateTableFields();
        }

        private void OnFieldTypeClicked(object sender, RoutedEventArgs e)
        {
            managedModel.SetSortOrder(3);
            PopulateTableFields();
        }

        private void OnCustomOrderClicked(object sender, RoutedEventArgs e)
        {
            managedModel.SetSortOrder(4);
            PopulateTableFields();
        }

        /// <summary>
        /// Marks right-clicks handled so they go no further up the tree.
        /// </summary>
        private void OnRightButtonClicked(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #region Public Methods

        /// <summary>
        /// Binding sources for the table drop-down and the field list.
        /// </summary>
        public ObservableCollection<TableNameEntry> TableAliasNames
        {
            get
            {
                return TableNames;
            }
        }

        public ObservableCollection<FieldRow> FieldRows
        {
            get
            {
                return TableFields;
            }
        }


        #endregion

        /// <summary>
        /// Walks visual parents up to the first ListViewItem. It returns null at the root or when a
        /// parent is not a UIElement.
        /// </summary>
        private static ListViewItem FindParentListViewItem(UIElement element)
        {
            var parent = element;
            while (parent != null)
            {
                ListViewItem correctlyTyped = parent as ListViewItem;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

        /// <summary>
        /// Anchors the menu below the sort button and checks only the item at the model's sort
        /// order minus one.
        /// </summary>
        private void SortMenu_Opened(object sender, RoutedEventArgs e)
        {
            SortMenu.PlacementTarget = Sort;
            SortMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            //Loop through the items in the ContextMenu and uncheck all of them.
            foreach (object item in SortMenu.Items)
            {
                (item as MenuItem).IsChecked = false;
            }
            //Now get the item that should be checked and check it.
            (SortMenu.Items.GetItemAt(managedModel.GetSortOrder() - 1) as MenuItem).IsChecked = true;
        }

        /// <summary>
        /// A drag leaving the list removes the insertion line; Fields_MouseMove also removes it
        /// after DoDragDrop returns.
        /// </summary>
        private void Fields_DragLeave(object sender, DragEventArgs e)
        {
            RemoveDragLeaveHandler();
        }

        /// <summary>
        /// Styles and wires each generated row container once, and starts editing on a newly
        /// created field.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (Fields.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                for (var i = 0; i < Fields.Items.Count; i++)
                {
                    // Stops at the first row without a container; the rest are handled on a later
                    // status change.
                    var item = (ListViewItem)Fields.ItemContainerGenerator.ContainerFromIndex(i);
                    if (item == null)
                    {
                        return;
                    }
                    // Tag marks a container as already set up, so repeated status changes do not
                    // attach handlers twice.
                    if (item.Tag == null)
                    {
                        if (i == 0)
                        {
                            // Only the first row gets the top gap.
                            item.Margin = new System.Windows.Thickness(0, TopOfFirstElementMargin, 0, 0);
                        }
                        var border = Helper.FindVisualChild<Border>(item);
                        if (border != null)
                        {
                            border.CornerRadius = new CornerRadius(0);
                            var description = Helper.FindVisualChild<Border>(border);
                            if (description != null)
                            {
                                description.BorderThickness = new Thickness(0);
                                description.CornerRadius = new CornerRadius(0);
                                var rectangle = Helper.FindVisualChild<System.Windows.Shapes.Rectangle>(description);
                                if (rectangle != null)
                                {
                                    rectangle.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        StyleTypeComboBox(item);
                        // Hands the CanRename method to the inline text box as its editability
                        // test.
                        Helper.FindVisualChild<FMInlineEditableTextBox>(item).IsEditable = CanRename;
                        item.Selected += new RoutedEventHandler(NewItem_Selected);
                        item.Unselected += new RoutedEventHandler(NewItem_Unselected);
                        item.MouseEnter += new MouseEventHandler(NewItem_MouseEnter);
                        item.MouseLeave += new MouseEventHandler(NewItem_MouseLeave);
                        item.Tag = true;

                        // The new field's row is selected and opened for editing as soon as its
                        // container exists.
                        if (Fields.Items[i] == newField)
                        {
                            item.IsSelected = true;
                            var fir = Helper.FindVisualChild<FMInlineEditableTextBox>(item);
                            fir.IsEditing = true;
                            newField = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the margin of the header row presenter that contains this header.
        /// </summary>
        private void FieldNameColumnHeader_Loaded(object sender, RoutedEventArgs e)
        {
            GridViewHeaderRowPresenter parent = LOTUtilities.GetVisualParent<GridViewHeaderRowPresenter>(sender as Border);
            if (parent != null)
            {
                parent.Margin = new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Example: list 300 wide and type column 80 gives 220. The width is never negative.
        /// </summary>
        public double FieldNameColumnWidth
        {
            get
            {
                return Math.Max(0.0, Fields.ActualWidth - fieldTypeColumn.ActualWidth);
            }
            set
            {
                // The type column takes whatever width the name column leaves.
                if (value != fieldNameColumn.ActualWidth)
                {
                    fieldNameColumn.Width = value;
                    fieldTypeColumn.Width = Fields.ActualWidth - fieldNameColumn.ActualWidth;
                }
            }
        }

        /// <summary>
        /// On resize, bindings are told to re-read FieldNameColumnWidth.
        /// </summary>
        private void FieldPicker_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(@"FieldNameColumnWidth"));
        }

        /// <summary>
        /// Shows contextual help through the model.
        /// </summary>
        private void FieldPicker_HelpExecuted(object sender, RoutedEventArgs e)
        {
            managedModel.ShowContextualHelp();
        }

        #region Search
        /// <summary>
        /// If the search is displayed
        /// </summary>
        public bool IsSearchVisible
        {
            get 
            {
                return this.isSearchVisible;
            }
            set
            {
                // Acts only on a real change. Showing scales the search box in, fades the table
                // drop-down and disables it, so the table cannot change while filtering.
                if (this.isSearchVisible != value)
                {
                    this.isSearchVisible = value;

                    if (value)
                    {
                        this.Search.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, ShowSearchAnimation);
                        this.Search.BeginAnimation(UIElement.OpacityProperty, FadeInAnimation);
                        this.TablePopup.BeginAnimation(UIElement.OpacityProperty, FadeOutAnimation);
                        this.Search.IsEnabled = true;
                        this.TablePopup.IsEnabled = false;
                        this.Search.SelectAll();
                    }
                    else
                    {
                        // Clearing the text on hide lets the filter pass every row again.
                        this.Search.Text = string.Empty;
                        this.Search.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, HideSearchAnimation);
                        this.Search.BeginAnimation(UIElement.OpacityProperty, FadeOutAnimation);
                        this.TablePopup.BeginAnimation(UIElement.OpacityProperty, FadeInAnimation);
                        this.Search.IsEnabled = false;
                        this.TablePopup.IsEnabled = true;
                    }

                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsSearchVisible"));
                }
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            this.IsSearchVisible = !this.IsSearchVisible;
        }

        private void Search_TextChanged(object sender, EventArgs e)
        {
            if (this.managedModel != null)
            {
                // Assigning the Filter refreshes the default view; ResultCount then counts the
                // rows that pass.
                CollectionViewSource.GetDefaultView(this.TableFields).Filter = this.TableFieldsFilter;
                this.Search.ResultCount = CollectionViewSource.GetDefaultView(TableFields).Cast<object>().Count();
                // Model selection is pruned only while there is search text.
                if (Search.HasText)
                {
                    UpdateSelection();
                }
            }
        }

        #endregion Search

        /// <summary>
        /// Swallows plain presses on rows so a multi-row selection survives the start of a drag;
        /// the click is replayed on release.
        /// </summary>
        private void ListViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // With Ctrl or Shift held, the ListView's own multi-select handling runs unchanged.
            bool isCtrlPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool isShiftPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            if (isCtrlPressed || isShiftPressed)
            {
                return;
            }

            FieldRow fieldRow = ((ListViewItem)sender).DataContext as FieldRow;
            if (fieldRow == null) return;

            // If this item is already selected, then don't have to do anything. If this was a multiple selection, keep it that way.
            // Otherwise, it is a drag and don't want to wait for a click. Unselect all the others and select this.
            if (!fieldRow.IsSelected)
            {
                Fields.SelectedItems.Clear();
                Fields.SelectedItems.Add(fieldRow);
            }

            // ignore a mouse down on the toggle button (Type ComboBox). We want to experience drag/drop on everything else
            if ((e.OriginalSource as FrameworkElement).TemplatedParent is ToggleButton)
                return;

            // do not overwrite any event we used for renaming
            if (!IsRenaming || Fields.SelectedItems.Count > 1)
            {
                // Swallowing the press keeps the ListView from collapsing the selection.
                // isClickDelayed lets mouse-up replay it if no drag follows.
                isClickDelayed = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Replays a click only if the press was swallowed and no drag began in between.
        /// </summary>
        private void ListViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // reintroduces click selection of FMInlineEditableTextBoxes
            FrameworkElement trigger = (e.OriginalSource as FrameworkElement).TemplatedParent as FrameworkElement;

            if(isClickDelayed && trigger != null)
            {
                // The replayed event is raised as MouseDown on the templated parent of the element
                // under the pointer, such as the inline text box.
                MouseButtonEventArgs replayedDownEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left, e.StylusDevice);
                replayedDownEvent.RoutedEvent = UIElement.MouseDownEvent;
                trigger.RaiseEvent(replayedDownEvent);
                isClickDelayed = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// A click on the list itself moves keyboard focus to it and stops the event there.
        /// </summary>
        private void Fields_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Fields.Focus();
            e.Handled = true;
        }

        #region Field Modification

        /// <summary>
        /// False while no model is set.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return managedModel != null ? managedModel.CanCreateOrEditField() : false;
            }
        }

        /// <summary>
        /// Example: one row selected and it is the asked-for field, with editing allowed, gives
        /// true. Two selected rows always give false.
        /// </summary>
        public bool CanRename(object field)
        {
            return Fields.SelectedItems.Count == 1 && Fields.SelectedItems[0] == field && IsEditable;            
        }

        /// <summary>
        /// If we are editing a text field, stop editing.
        /// </summary>
        public void CommitEditing()
        {
            if (IsKeyboardFocusWithin)
            {
                // stop editing and restore displayed name
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// True while a field name is being edited in place
        /// </summary>
        bool IsRenaming
        {
            // Set by FieldNameTextBox_EditExecuted and cleared by Save or Revert. Fields_MouseMove
            // and ListViewItem_PreviewMouseDown read it.
            get;
            set;
        }

        /// <summary>
        /// Selection shows the row's type drop-down and notifies the inline text box of the click
        /// time.
        /// </summary>
        private void NewItem_Selected(object sender, RoutedEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            Helper.FindVisualChild<FMInlineEditableTextBox>(item).UpdateClickTime(true);
            StyleTypeComboBox(item);
        }
        /// <summary>
        /// Leaving selection ends inline editing and hides the type drop-down unless the row is
        /// hovered.
        /// </summary>
        private void NewItem_Unselected(object sender, RoutedEventArgs e)
        {
            ListViewItem item = (ListViewItem)sender;
            Helper.FindVisualChild<FMInlineEditableTextBox>(item).IsEditing = false;           
            StyleTypeComboBox(item);
        }

        /// <summary>
        /// Rename begins: the editor gets the raw field name, fully selected.
        /// </summary>
        private void FieldNameTextBox_EditExecuted(object sender, EventArgs e)
        {
            FMInlineEditableTextBox fieldINETB = (FMInlineEditableTextBox)sender;
            FieldRow fieldRow = fieldINETB.DataContext as FieldRow;
            if (fieldRow == null) return;

            fieldINETB.Text = fieldRow.fieldName;
            fieldINETB.SelectAll();

            // Holds back list refreshes so the row under the editor is not rebuilt mid-edit.
            delayUpdate = true;
            IsRenaming = true;
        }

        private void FieldNameTextBox_SaveExecuted(object sender, EventArgs e)
        {
            FMInlineEditableTextBox fieldINETB = (FMInlineEditableTextBox)sender;
            FieldRow fieldRow = fieldINETB.DataContext as FieldRow;
            if (fieldRow == null) return;

            string newFieldName = fieldINETB.Text;
            string oldFieldName = fieldRow.fieldName;
            // The model may rewrite newFieldName through ref; true means the rename was accepted.
            bool hasValidFieldName = managedModel.ChangeFieldName(oldFieldName, ref newFieldName);

            if (hasValidFieldName)
            {
                fieldRow.fieldName = newFieldName;
                // Adds the new name to the model's selection.
                managedModel.AddFieldSelected(newFieldName);
            }
            else
            {
                Fields.Focus();
            }

            // The editor is set back to DisplayName, whether the rename succeeded or not.
            if (fieldRow.DisplayName != fieldINETB.Text) fieldINETB.Text = fieldRow.DisplayName;

            // Refreshes are allowed again, but one skipped during the edit is not re-run here.
            delayUpdate = false;
            IsRenaming = false;
        }

        private void FieldNameTextBox_RevertExecuted(object sender, EventArgs e)
        {
            FMInlineEditableTextBox fieldINETB = (FMInlineEditableTextBox)sender;
            FieldRow fieldRow = fieldINETB.DataContext as FieldRow;
            if (fieldRow == null) return;
            // Cancel restores the displayed name without asking the model.
            fieldINETB.Text = fieldRow.DisplayName;

            delayUpdate = false;
            IsRenaming = false;
        }
        /// <summary>
        /// The clicked row becomes the sole selection if it was not selected. Menu items are then
        /// enabled by editability and, for tagged items, by there being exactly one selection.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = (ContextMenu)sender;
            bool isEditable = IsEditable;
            FieldRow currentRow = cm.DataContext as FieldRow;
            if (currentRow == null) return;

            // If the menu was opened on a field that is not selected,
            // we should select that field. Because unwanted things could happen if we don't.
            if (!currentRow.IsSelected)
            {
                Fields.SelectedItems.Clear();
                Fields.SelectedItems.Add(currentRow);
            }
            
            bool oneSelected = Fields.SelectedItems.Count == 1;
            foreach (MenuItem item in cm.Items)
            {
                if (item.Tag == null)
                {
                    // This option is always possible in edit mode, otherwise, grayed out
                    item.IsEnabled = isEditable;
                }
                else
                {
                    // This option is only available in certain conditions
                    // 1) Editing is possible
                    // 2) Exactly one field is selected
                    item.IsEnabled = isEditable & oneSelected;
                }
            }
        }
        /// <summary>
        /// Opens inline editing on the row behind the menu's DataContext.
        /// </summary>
        private void RenameField_Click(object sender, RoutedEventArgs e)
        {
            MenuItem s = sender as MenuItem;
            FieldRow fieldRow = s.DataContext as FieldRow;
            if (fieldRow == null) return;
            ListViewItem currentItem = Fields.ItemContainerGenerator.ContainerFromItem(fieldRow) as ListViewItem;
            FMInlineEditableTextBox fieldINETB = Helper.FindVisualChild<FMInlineEditableTextBox>(currentItem);
            fieldINETB.IsEditing = true;
        }

        private void FieldOptions_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            FieldRow fieldRow = mi.DataContext as FieldRow;
            if (fieldRow == null) return;
            // Same launch as Advanced_Click, but with the flag false.
            managedModel.LaunchFieldOptions(fieldRow.fieldName, false);
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            FieldRow fieldRow = mi.DataContext as FieldRow;
            if (fieldRow == null) return;
            managedModel.LaunchFieldOptions(fieldRow.fieldName, true);
        }

        private void DeleteField_Click(object sender, RoutedEventArgs e)
        {
            // Passes no field name; what is deleted is up to the model.
            managedModel.DeleteField();
        }
        /// <summary>
        /// Loads once, on the first read with a model set, and announces the change so bindings
        /// pick it up.
        /// </summary>
        public string[] FieldTypes
        {
            get
            {
                if (fieldTypes == null && managedModel != null)
                {
                    managedModel.GetListOfFieldTypes(out fieldTypes);
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("FieldTypes"));
                }
                return fieldTypes;
            }
        }
        /// <summary>
        /// Opening a row's type drop-down makes that row the only selection.
        /// </summary>
        private void FieldType_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            FieldRow fieldRow = cb.DataContext as FieldRow;
            if (fieldRow == null) return;
            Fields.SelectedItems.Clear();
            Fields.SelectedItems.Add(fieldRow);
        }
        private void FieldType_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            ComboBox fieldTypeComboBox = (ComboBox)sender;
            FieldRow fieldRow = fieldTypeComboBox.DataContext as FieldRow;
            if (fieldRow == null) return;

            // If the model rejects the new type, the list is rebuilt so the drop-down shows the
            // stored type again.
            if (!managedModel.ChangeFieldType(fieldRow.fieldName, fieldTypeComboBox.SelectedIndex))
            {
                PopulateTableFields();
            }
            // Handled so this routed SelectionChanged does not bubble to Fields_SelectionChanged
            // and rewrite the model's selection.
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// Hover changes re-evaluate the type drop-down's visibility.
        /// </summary>
        private void NewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            StyleTypeComboBox(((ListViewItem)sender));
        }

        private void NewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            StyleTypeComboBox(((ListViewItem)sender));
        }

        /// <summary>
        /// The type drop-down is visible only on selected or hovered rows.
        /// </summary>
        private void StyleTypeComboBox(ListViewItem item)
        {
            ToggleButton typeCombo = Helper.FindVisualChild<ToggleButton>(item);
            if (typeCombo == null) return;
            if (item.IsSelected || item.IsMouseOver)
            {
                typeCombo.Visibility = Visibility.Visible;
            }
            else 
            {
               typeCombo.Visibility = Visibility.Collapsed;
            }
        }
        private void FieldType_MouseMove(object sender, MouseEventArgs e)
        {
            // Handled so Fields_MouseMove does not start a drag from inside the type drop-down.
            e.Handled = true;
        }
        /// <summary>
        /// Hidden rather than collapsed, so the placeholder keeps its layout space.
        /// </summary>
        private void SetDefaultTextVisible(bool hasFields)
        {
            if(hasFields)
            {
                NewFileText.Visibility = Visibility.Hidden;
            }
            else
            {
                NewFileText.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Does nothing while the AddField button is disabled. Otherwise it asks the model for a
        /// field and shows its row, with selection and editing deferred to
        /// ItemContainerGenerator_StatusChanged.
        /// </summary>
        public void CreateNewField()
        {
            //Do not create a new field if one cannot be shown
            if (!AddField.IsEnabled)
            {
                return;
            }
            // Search text is cleared so the new row is not filtered out.
            Search.Text = string.Empty;
            string fieldName;
            string type;
            if (managedModel.CreateField(out fieldName, out type))
            {
                Fields.SelectedItems.Clear();
                // If a rename was in progress, its held-back refresh runs now. That refresh may
                // already list the new field, and then its row is reused.
                if (delayUpdate)
                {
                    delayUpdate = false;
                    NotifyWindowChange(); // Now we are done.
                }
                // The row is looked up by the name the model returned.
                newField = TableFields.FirstOrDefault(f => f.fieldName == fieldName);
                // Otherwise the row is added locally rather than through a full refresh. Selection and
                // inline editing are applied later, once its container exists.
                if (newField == null)
                {
                    newField = new FieldRow(managedModel, fieldName, type);
                    TableFields.Add(newField);
                }
                // Scrolling makes the ListView generate the row's container, which is what
                // triggers the deferred selection and editing.
                Fields.ScrollIntoView(newField);
                SetDefaultTextVisible(true);

                managedModel.ChangeFieldName(fieldName, ref fieldName);
                // Count of all rows, now that the search is cleared.
                Search.ResultCount = TableFields.Count;
            }
        }

        private void NewField_Clicked(object sender, RoutedEventArgs e)
        {
            CreateNewField();
        }

        #region Drag Preferences

        /// <summary>
        /// Pulls field placement, label placement and control style from the model, then
        /// re-announces the expander state.
        /// </summary>
        private void RefreshDragPreferences()
        {
            RefreshFieldPlacement();
            RefreshLabelPlacement();
            UpdateControlStyleItems();
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsDragPreferencesExpanded"));
        }

        /// <summary>
        /// False without a model. The setter writes straight to the model without a null check.
        /// </summary>
        public bool IsDragPreferencesExpanded
        {
            get
            {
                return managedModel == null ? false : managedModel.IsExpanded();
            }
            set
            {
                managedModel.SetExpandedState(value);
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public FieldPlacement FieldControlPlacement
        {
            get
            {
                return fieldControlPlacement;
            }
            set
            {
                if (fieldControlPlacement != value)
                {
                    fieldControlPlacement = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("FieldControlPlacement"));
                }
            }
        }

        private void RefreshFieldPlacement()
        {
            // The model's integer is cast directly to the enum.
            FieldControlPlacement = (FieldPlacement)managedModel.GetFieldPlacement();
        }

        private void CommitFieldPlacement(FieldPlacement fieldPlacement)
        {
            // The control updates first, then the model gets the enum as an int.
            FieldControlPlacement = fieldPlacement;
            managedModel.SetFieldPlacement((int)fieldPlacement);
        }

        private void VerticalFieldPlacementButton_Click(object sender, RoutedEventArgs e)
        {
            // Each placement button commits one fixed enum value.
            CommitFieldPlacement(FieldPlacement.Vertical);
        }

        private void HorizontalFieldPlacementButton_Click(object sender, RoutedEventArgs e)
        {
            CommitFieldPlacement(FieldPlacement.Horizontal);
        }
        /// <summary>
        /// Same change-only notification pattern as FieldControlPlacement.
        /// </summary>
        public LabelPlacement FieldLabelPlacement
        {
            get
            {
                return labelPlacement;
            }
            set
            {
                if (labelPlacement != value)
                {
                    labelPlacement = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(@"FieldLabelPlacement"));
                }
            }
        }

        private void RefreshLabelPlacement()
        {
            // The model's integer is cast directly to the enum.
            FieldLabelPlacement = (LabelPlacement)managedModel.GetLabelPlacement();
        }

        // Commit the new label placement to the model
        private void CommitLabelPlacement(LabelPlacement labelPlacement)
        {
            // The UI property updates first, then the model.
            FieldLabelPlacement = labelPlacement;
            managedModel.SetLabelPlacement((int)labelPlacement);
        }

        private void NoLabelPlacementButton_Click(object sender, RoutedEventArgs e)
        {
            // Each label button commits one fixed LabelPlacement value.
            CommitLabelPlacement(LabelPlacement.None);
        }

        private void TopLabelPlacementButton_Click(object sender, RoutedEventArgs e)
        {
            CommitLabelPlacement(LabelPlacement.Top);
        }

        private void LeftLabelPlacementButton_Click(object sender, RoutedEventArgs e)
        {
            CommitLabelPlacement(LabelPlacement.Left);
        }

        private void WithinLabelPlacementButton_Click(object sender, RoutedEventArgs e)
        {
            CommitLabelPlacement(LabelPlacement.Within);
        }

        /// <summary>
        /// This method exists for use cases where the selection was changed from the model and the UI control
        /// needs to be updated with the change.
        /// </summary>
        private void UpdateControlStyleItems()
        {
            // Picks the first entry whose Style equals the model's value. With no match, the combo
            // box keeps its selection.
            int selectedStyle = managedModel.GetControlStyle();

            for (int index = 0; index < ControlStyles.Length; ++index)
            {
                if (selectedStyle == ControlStyles[index].Style)
                {
                    // Changing SelectedIndex raises controlStyleComboBox_SelectionChanged, which
                    // writes the same style back to the model and updates the IsSelected flags.
                    controlStyleComboBox.SelectedIndex = index;
                    break;
                }
            }
        }

        /// <summary>
        /// Loads the style list from the model once and announces it for binding.
        /// </summary>
        public ControlStyle[] ControlStyles
        {
            get
            {
                if (controlStyles == null && managedModel != null)
                {
                    controlStyles = managedModel.GetControlStyleMenuItemList();
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ControlStyles"));
                }
                return controlStyles;
            }
        }

        private void controlStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Update selected index, if changed
            ControlStyle selectedItem = (ControlStyle)controlStyleComboBox.SelectedItem;
            // The model is updated first, then IsSelected is moved from the removed items to the
            // added ones.
            managedModel.SetControlStyle(selectedItem.Style);

            foreach (ControlStyle old in e.RemovedItems)
            {
                old.IsSelected = false;
            }
            foreach (ControlStyle current in e.AddedItems)
            {
                current.IsSelected = true;
            }
        }

        #endregion

        // Wire to RoutedCommand Rename
        private void Rename_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Renaming applies to exactly one selected row whose container and text box exist.
            if (this.Fields.SelectedItems.Count != 1) return;

            FMInlineEditableTextBox fmINETB = Helper.FindVisualChild<FMInlineEditableTextBox>(this.Fields.ItemContainerGenerator.ContainerFromIndex(this.Fields.SelectedIndex) as ListViewItem);
            if (fmINETB != null)
            {
                fmINETB.IsEditing = true;
                e.Handled = true;
            }
        }

        // Wire to RoutedCommand Rename
        private void Rename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // False with anything but one selection or while that row is already editing, so Enter
            // pressed inside an open editor is not claimed by the command.
            if (this.Fields.SelectedItems.Count != 1)
            {
                e.CanExecute = false;
                return;
            }

            FMInlineEditableTextBox fmINETB = Helper.FindVisualChild<FMInlineEditableTextBox>(this.Fields.ItemContainerGenerator.ContainerFromIndex(this.Fields.SelectedIndex) as ListViewItem);
            e.CanExecute = fmINETB != null && !fmINETB.IsEditing;
        }

    }
}
