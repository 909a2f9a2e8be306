/*
 * Shows one row of the add-on tree, either a group header or a single add-on built from an
 * AddonInfo and backed by an IAddonSourceModel. The SelectionVisualState setter is the one place
 * that paints a row and moves it into or out of editing, and the rename, hover and double-click
 * handlers all go through it. A rename is sent to the model, which makes the owner tree rebuild.
 * Drags use static state that every row shares: a mouse press arms the drag, a mouse move starts
 * it by packing the model's XML and the drag size into length-prefixed streams, and releasing the
 * button clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WindowsUI;
using WindowsUI.LayoutObjectTree;

namespace WindowsUI.Addon
{
    /// <summary>
    /// The item in the TreeView that contains an add-on row in the TreeView. Handles interaction 
    /// with the model, the image in the TreeView, and and displaying the various elements in the
    /// TreeView item.
    /// </summary>
    [DebuggerDisplay("HeaderText = {HeaderText}, LayoutObjectKey = {LayoutObjectKey}, LayoutObjectType = {LayoutObjectType}, SelectionVisualState = {SelectionVisualState}, IsAddonPreviewAvailable = {IsAddonPreviewAvailable}, IsExpanded = {IsExpanded}, Items.Count = {Items.Count}")]
    public partial class AddonTreeViewItem : TreeViewItem, INotifyPropertyChanged
    {
        #region enumerations
        /// <summary>
        /// Default and UnselectedHover are the unselected looks, ActiveSelection and
        /// InactiveSelection the selected ones, and Editing shows the header text box in edit mode.
        /// </summary>
        public enum SelectionState
        {
            Default = 0,
            UnselectedHover,
            ActiveSelection,
            InactiveSelection,
            Editing
        }
        #endregion

        #region class members
        /// <summary>
        /// AddonID, DisplayName and both drag sizes read straight from this field, so it must be
        /// set before any of them is used.
        /// </summary>
        private AddonInfo mAddon;
        /// <summary>
        /// Starts as Visible, because that is the default value of the Visibility enum.
        /// </summary>
        private Visibility mIsAddonPreviewAvailable;
        private AddonTreeView mOwnerTV;
        private IAddonSourceModel mModel;
        private SelectionState mInteraction;
        #endregion

        #region Properties
        /// <summary>
        /// The automation name follows the header, so accessibility tools report the current or
        /// renamed text.
        /// </summary>
        public string HeaderText
        {
            get { return this.headerTextBox.Text; }
            set
            {
                this.headerTextBox.Text = value;
                AutomationProperties.SetName(this, value);
            }
        }

        public AddonTreeView OwnerTV 
        { 
            get
            { 
                return mOwnerTV;
            }
            set
            {
                mOwnerTV = value;
            }
        }

        /// <summary>
        /// Group rows always report Collapsed, whatever value is stored. The setter does nothing
        /// unless the value changes; otherwise it shows the icon fully for Visible, at half opacity
        /// for anything else, and then raises PropertyChanged.
        /// </summary>
        public Visibility IsAddonPreviewAvailable
        {
            get
            {
                if (IsGroup)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return mIsAddonPreviewAvailable;
                }
            }
            private set
            {
                if (mIsAddonPreviewAvailable != value)
                {
                    if (IsGroup)
                    {
                        this.headerTextBox.FontWeight = FontWeights.Bold;
                    }
                    this.headerTextBox.Foreground = SystemColors.ControlTextBrush;
                    if (value == Visibility.Visible)
                    {
                        this.headerImage.Opacity = 1.0;
                    }
                    else
                    {
                        this.headerImage.Opacity = 0.5;
                    }
                    mIsAddonPreviewAvailable = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsAddonPreviewAvailable"));
                }
            }
        }
        public string AddonID { 
            get {
                return mAddon.mAddonID;
            }
        }
        public string DisplayName { 
            get {
                return mAddon.mName;
            }
        }
        /// <summary>
        /// The drag width and height come from AddonInfo and are packed as raw floats into the drag
        /// data in TreeViewItem_MouseMove.
        /// </summary>
        public float dragHeight {
            get
            {
                return mAddon.mDragHeight;
            }
        }

        public float dragWidth
        {
            get
            {
                return mAddon.mDragWidth;
            }
        }

        public bool IsGroup { get; set; }

        /// <summary>
        /// Always false, so the children of a row are never marked as needing a refresh.
        /// </summary>
        public bool IsChildItemsRefreshNeeded
        {
            get
            {
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Loads only the XAML part; the model, the add-on and the group flag stay unset.
        /// </summary>
        private AddonTreeViewItem()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters: mAddon must be set before DataContext takes AddonID and before
        /// RefreshAddonInfo reads the name and icon, and the last step paints the Default
        /// background.
        /// </summary>
        public AddonTreeViewItem(IAddonSourceModel model, AddonInfo addon, bool isGroup)
        {
            InitializeComponent();
            headerTextBox.IsEditable = CanRename;
            mModel = model;
            mAddon = addon;
            IsGroup = isGroup;
            this.DataContext = AddonID;
            RefreshAddonInfo();
            SelectionVisualState = SelectionState.Default;
        }
        #endregion

        #region initialization helpers
        /// <summary>
        /// Group rows get their name in bold and are expanded, with no icon. Add-on rows take their
        /// name, then decode mIcon, write it out again as PNG and load that into a 48x48
        /// BitmapImage. If the bytes are null, empty or can't be read, the packaged add-on icon is
        /// used.
        /// </summary>
        public void RefreshAddonInfo()
        {
            if (IsGroup)
            {
                HeaderText = DisplayName;
                this.headerTextBox.FontWeight = FontWeights.Bold;
                this.IsExpanded = true;
                return;
            }
            HeaderText = mAddon.mName;
            RefreshVisibility();

            bool imageSet = false;
            if (null != mAddon.mIcon && mAddon.mIcon.Length > 0)
            {
                System.Drawing.Image icon = null;
                try
                {
                    // Image.FromStream throws ArgumentException for bytes that aren't a readable
                    // image; catching it leaves icon null, so the default icon is used.
                    icon = System.Drawing.Image.FromStream(new MemoryStream(mAddon.mIcon));
                }
                catch (ArgumentException)
                {
                    icon = null;
                }
                BitmapImage bmp = new BitmapImage();
                if (null != icon)
                {
                    try
                    {
                        bmp.BeginInit();
                        MemoryStream memoryStream = new MemoryStream();
                        icon.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                        // The stream is rewound after Save so the BitmapImage reads the PNG from
                        // its first byte.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        bmp.StreamSource = memoryStream;
                        bmp.DecodePixelWidth = 48;
                        bmp.DecodePixelHeight = 48;
                        bmp.EndInit();
                        this.headerImage.Source = bmp;
                        imageSet = true;
                    }
                    finally
                    {
                        // The GDI+ image can be disposed here because its pixels were already
                        // copied as PNG into memoryStream.
                        icon.Dispose();
                    }
                }
            }
            if (false == imageSet)
            {
                // Pack URI for an icon stored as a resource in the WindowsUI assembly.
                var imageUri = new Uri("pack://application:,,,/WindowsUI;Component/Addons/Icons/addon.png", UriKind.Absolute);
                if (null != imageUri)
                {
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = imageUri;
                    bmp.EndInit();
                    this.headerImage.Source = bmp;
                }
            }
        }

        public void RefreshVisibility()
        {
        }
        #endregion

        #region model interaction helpers
        /// <summary>
        /// Does anything only while the row is Editing. It first sets ActiveSelection, which ends
        /// editing, and takes focus. The model is called only when the text differs from the stored
        /// name, and a return of 0 counts as success. On success the owner tree is rebuilt, and
        /// every item at both levels must be an AddonTreeViewItem, since the foreach casts throw
        /// otherwise. On failure, or when the row has no owner, RefreshAddonInfo resets the header
        /// from mAddon.
        /// </summary>
        public void CommitAddonName()
        {
            if (SelectionVisualState == SelectionState.Editing)
            {
                SelectionVisualState = SelectionState.ActiveSelection;
                this.Focus();
                if (DisplayName != HeaderText)
                {
                    if (mModel.ChangeAddonName(AddonID, HeaderText) == 0)
                    {
                        if (null != mOwnerTV)
                        {
                            mOwnerTV.RebuildTree();
                            // The rebuild replaces the rows, so selection is found again by name:
                            // in each group, the first child whose DisplayName equals the new text
                            // is selected.
                            foreach (AddonTreeViewItem groupItem in mOwnerTV.Items)
                            {
                                foreach (AddonTreeViewItem addonItem in groupItem.Items)
                                {
                                    if (addonItem.DisplayName == HeaderText)
                                    {
                                        addonItem.IsSelected = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            RefreshAddonInfo();
                        }
                    }
                    else
                    {
                        RefreshAddonInfo();
                    }
                }
            }
        }

        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
        }

        private void TreeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region UI Interaction Helpers
        /// <summary>
        /// Stores the state, then paints it. Only Default and ActiveSelection change the text box's
        /// click timing, and hover and inactive selection share the menu brush. Editing calls
        /// EditHeaderTextBox, which on a group row sets this property again to Default, so a group
        /// never stays in Editing.
        /// </summary>
        public SelectionState SelectionVisualState
        {
            get { return mInteraction; }
            set
            {
                mInteraction = value;
                switch (value)
                {
                    case SelectionState.Default:
                        this.Background = SystemColors.WindowBrush;
                        this.headerGrid.Background = SystemColors.WindowBrush;
                        this.headerTextBox.IsEditing = false;
                        this.headerTextBox.UpdateClickTime(false);
                        break;

                    case SelectionState.ActiveSelection:
                        this.Background = SystemColors.GradientInactiveCaptionBrush;
                        this.headerGrid.Background = SystemColors.GradientInactiveCaptionBrush;
                        this.headerTextBox.IsEditing = false;
                        this.headerTextBox.UpdateClickTime(true);
                        break;

                    case SelectionState.UnselectedHover:
                    case SelectionState.InactiveSelection:
                        this.Background = SystemColors.MenuBrush;
                        this.headerGrid.Background = SystemColors.MenuBrush;
                        this.headerTextBox.IsEditing = false;
                        break;

                    case SelectionState.Editing:
                        this.Background = SystemColors.GradientInactiveCaptionBrush;
                        this.headerGrid.Background = SystemColors.GradientInactiveCaptionBrush;
                        this.EditHeaderTextBox();
                        break;
                }
            }
        }

        /// <summary>
        /// Hover is entered only from Default and left only back to Default, so the mouse never
        /// overwrites a selection or an edit.
        /// </summary>
        private void headerGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (SelectionVisualState == SelectionState.Default)
            {
                SelectionVisualState = SelectionState.UnselectedHover;
            }
        }

        private void headerGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (SelectionVisualState == SelectionState.UnselectedHover)
            {
                SelectionVisualState = SelectionState.Default;
            }
        }
        #endregion

        #region Rename state methods
        /// <summary>
        /// The argument is ignored; only group rows refuse a rename.
        /// </summary>
        public bool CanRename(object data)
        {
            return false == IsGroup;
        }

        /// <summary>
        /// Reloads the stored name before editing starts, so text left from an earlier edit is
        /// dropped.
        /// </summary>
        public void EditHeaderTextBox()
        {
            if (false == IsGroup)
            {
                this.HeaderText = mAddon.mName;
                this.headerTextBox.IsEditing = true;
            }
            else
            {
                SelectionVisualState = SelectionState.Default;
            }
        }

        /// <summary>
        /// Restoring the text first makes CommitAddonName find DisplayName equal to HeaderText, so
        /// it only leaves editing and never calls the model.
        /// </summary>
        private void RevertHeaderTextBox()
        {
            this.HeaderText = mAddon.mName;
            this.CommitAddonName();
        }

        /// <summary>
        /// The check keeps a second edit command from running EditHeaderTextBox again, which would
        /// overwrite the text being typed.
        /// </summary>
        private void headerTextBox_EditExecuted(object sender, EventArgs e)
        {
            if (SelectionVisualState != SelectionState.Editing)
            {
                SelectionVisualState = SelectionState.Editing;
            }
        }

        private void headerTextBox_SaveExecuted(object sender, EventArgs e)
        {
            this.CommitAddonName();
        }

        private void headerTextBox_RevertExecuted(object sender, EventArgs e)
        {
            this.RevertHeaderTextBox();
        }
        #endregion

        #region Drag and Drop

        /// <summary>
        /// Static, so one drag is tracked across every row: the row pressed is stored here until
        /// the button is released.
        /// </summary>
        public static AddonTreeViewItem DraggedItem { get; set; }
        static Point FirstDragPoint { get; set; }
        static FMInsertionAdorner InsertionAdorner { get; set; }

        /// <summary>
        /// A double-click starts a rename only on a row that is already actively selected.
        /// </summary>
        private void addonTVItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelectionVisualState == SelectionState.ActiveSelection)
            {
                SelectionVisualState = SelectionState.Editing;
            }
        }

        /// <summary>
        /// Marking the event handled stops it from bubbling up to the parent group row. A drag is
        /// armed only on add-on rows whose header lies within the visible viewport, allowing the
        /// minimum drag distance as slack.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;

            if (false == IsGroup && IsHeaderMostlyDisplayed(SystemParameters.MinimumVerticalDragDistance))
            {
                FirstDragPoint = e.GetPosition(this);
                DraggedItem = this;
            }
        }

        /// <summary>
        /// A drag starts once the pointer is over another row, or has moved on this row at least
        /// the minimum vertical drag distance. For example, with a distance of 4 and a press at Y
        /// 10, Y 13 does nothing and Y 14 starts the drag. No drag starts while editing.
        /// </summary>
        private void TreeViewItem_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && DraggedItem != null)
            {
                Point curPos = e.GetPosition(this);
                if (this.SelectionVisualState != SelectionState.Editing)
                {
                    if (DraggedItem != this || Math.Abs(FirstDragPoint.Y - curPos.Y) >= SystemParameters.MinimumVerticalDragDistance)
                    {
                        AddonTreeViewItem source = DraggedItem;
                        float[] size = { source.dragWidth, source.dragHeight};

                        string xmlOutput = "";
                        // The XML describing the add-on is produced by the model with both
                        // coordinates set to 0.
                        source.mModel.GenerateDragDropXML(source.AddonID, 0, 0, out xmlOutput);

                        Byte[] addonIdData = System.Text.Encoding.UTF8.GetBytes(xmlOutput);
                        // Each payload is the model's size header for its byte count, followed by
                        // the bytes themselves.
                        Byte[] addonIdHeader = mModel.GetSizeHeader(addonIdData.Length);

                        using (MemoryStream aoidStream = new MemoryStream())
                        {
                            aoidStream.Write(addonIdHeader, 0, addonIdHeader.Length);
                            aoidStream.Write(addonIdData, 0, addonIdData.Length);

                            // Two floats of 4 bytes give 8 bytes, copied raw in the machine's byte
                            // order.
                            Byte[] sizeData = new Byte[size.Length * 4];
                            Byte[] sizeHeader = mModel.GetSizeHeader(sizeData.Length);
                            Buffer.BlockCopy(size, 0, sizeData, 0, sizeData.Length);

                            using (MemoryStream sizeStream = new MemoryStream())
                            {
                                sizeStream.Write(sizeHeader, 0, sizeHeader.Length);
                                sizeStream.Write(sizeData, 0, sizeData.Length);

                                DataObject dataObj = new DataObject();
                                // The streams are handed over with autoConvert off. They stay open
                                // until the modal DoDragDrop returns, because the using blocks
                                // close only after it. The size goes under the drag-image size
                                // format, as the field picker's drag sends it.
                                dataObj.SetData("Mac-AOID", aoidStream, false);
                                dataObj.SetData("Mac-XMLD", sizeStream, false);

                                DragDrop.DoDragDrop(source, dataObj, DragDropEffects.Copy);
                            }
                        }
                        // Once the drop has finished, any insertion line that is still showing is
                        // taken away.
                        RemoveAdorner();
                    }
                }
                // Handled whenever a drag is armed and the button is down, even before the
                // threshold is reached.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Releasing the button disarms the drag and clears the insertion line.
        /// </summary>
        private void TreeViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DraggedItem = null;
            RemoveAdorner();
        }

        /// <summary>
        /// A threshold of 0 means the whole header must lie inside the viewport.
        /// </summary>
        internal bool IsHeaderFullyDisplayed()
        {
            return IsHeaderMostlyDisplayed(0);
        }

        /// <summary>
        /// Maps the header grid's bounds into the nearest ScrollViewer, which must exist, and adds
        /// VerticalOffset so both ranges use content coordinates. The viewport is then widened by
        /// the threshold on each side, plus the top padding at the bottom. For example, with offset
        /// 100, viewport 200, padding 0 and threshold 4, the range is 96 to 304: a header starting
        /// at 97 passes, and one starting at 95 fails.
        /// </summary>
        private bool IsHeaderMostlyDisplayed(double threshold)
        {
            if (!this.IsVisible)
            {
                return false;
            }

            ScrollViewer viewer = LOTUtilities.GetVisualParent<ScrollViewer>(this);
            GeneralTransform headerTransform = this.TransformToAncestor(viewer);
            Rect headerBounds = headerTransform.TransformBounds(new Rect(0, 0, headerGrid.RenderSize.Width, headerGrid.RenderSize.Height));
            double headerTop = headerBounds.Top + viewer.VerticalOffset;
            double headerBottom = headerBounds.Bottom + viewer.VerticalOffset;
            double viewerTop = viewer.VerticalOffset - threshold;
            double viewerBottom =  viewer.VerticalOffset + viewer.ViewportHeight + viewer.Padding.Top + threshold;

            return (viewerTop <= headerTop) && (viewerBottom >= headerBottom);
        }

        /// <summary>
        /// Measured against the row's full ActualHeight; at a height of 24, a Y of 12 or more
        /// counts as the bottom half.
        /// </summary>
        public bool IsInBottomHalf(Point mousePosition)
        {
            return mousePosition.Y >= this.ActualHeight / 2;
        }

        /// <summary>
        /// The adorner is created again only when none exists or the mouse crosses into the other
        /// half, so moving within one half leaves it alone.
        /// </summary>
        public void UpdateAdorner(Point mousePosition)
        {
            Debug.WriteLine(mousePosition);
            
            bool isInBottomHalf = IsInBottomHalf(mousePosition);
            if (null == InsertionAdorner || (isInBottomHalf != InsertionAdorner.IsInsertionLineOnBottom))
            {
                RemoveAdorner();
                var layer = AdornerLayer.GetAdornerLayer(this);
                var adorner = new FMInsertionAdorner(this, isInBottomHalf);
                layer.Add(adorner);
                InsertionAdorner = adorner;
                layer.Update(this);
            }
        }

        /// <summary>
        /// Returns true only if an adorner was actually removed.
        /// </summary>
        public bool RemoveAdorner()
        {
            if (null == InsertionAdorner)
            {
                return false;
            }

            AdornerLayer.GetAdornerLayer(this).Remove(InsertionAdorner);
            InsertionAdorner = null;
            return true;
        }
        #endregion

        #region Context Menu
        private void headerButton_Click(object sender, RoutedEventArgs e)
        { 
            ;
        }

        /// <summary>
        /// Rename needs both the model's permission and an add-on row; uninstall needs only an
        /// add-on row.
        /// </summary>
        public void RefreshContextMenu()
        {
            contextMenuItemRename.IsEnabled = mModel.AddonAllowsRenaming(AddonID) && (!IsGroup);
            contextMenuItemUninstall.IsEnabled = (!IsGroup);
        }

        private void contextMenuItemUninstall_Click(object sender, RoutedEventArgs e)
        {
            // The tree is rebuilt only when the model reports that the uninstall succeeded.
            if (mModel.UninstallAddon(AddonID, HeaderText))
            {
                if (null != mOwnerTV)
                {
                    mOwnerTV.RebuildTree();
                }
            }
            e.Handled = true;
        }

        private void contextMenuItemDetails_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Unlike a double-click, the menu goes into editing from any state.
        /// </summary>
        private void contextMenuItemRename_Click(object sender, RoutedEventArgs e)
        {
            SelectionVisualState = SelectionState.Editing;
            e.Handled = true;
        }
        #endregion
    }
}
