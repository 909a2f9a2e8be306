/*
 * Wraps one IScriptNode as a bindable row for a WPF list of scripts, folders and separators. The
 * constructor copies the node's name, type and status flags into fields and builds reusable Image
 * controls; Redraw copies the flags again later. Layout properties compute text margins and width
 * from indent, checkbox mode and which status icons are showing, and setters raise PropertyChanged
 * so bindings re-read them. Edits made through IsChecked, Expanded and scriptName go back to the
 * node, or to the workspace command model when the node is selected.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;
using System;

namespace WindowsUI.Scripting
{
    public class ScriptItem : INotifyPropertyChanged
    {
        private readonly IScriptNode mNode;
        private readonly EditWorkspace mWorkspace;

        /// <summary>
        /// Type, check state and indent are public fields as well as being exposed through
        /// properties; all layout arithmetic below reads these fields directly.
        /// </summary>
        public ScriptItemType mType;
        public bool mIsChecked;
        public int mIndent;
        private bool mFullAccess;
        private Image mFullAccessIcon;
        private bool mVisibleToSiriShortcut;
        private Image mVisibleToSiriShortcutIcon;
        private bool mIsDirty;
        private Image mIsDirtyIcon;
        private bool mIsExpanded;
        private Image mTriangleIcon;
        private readonly ScriptItem mParent;
        private int mIndex;
        private double mItemWidth;
        private bool mShowCheckboxes;
        private string mCheckboxTooltip;

        /// <summary>
        /// Display text for separators: a long run of dash characters, paired with TrimmingType
        /// returning None so no ellipsis is added.
        /// </summary>
        const string kSeparatorName = "——————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————————";

        public ScriptItem(EditWorkspace workspace, IScriptNode node, ScriptItem parent, int index, int indent) 
        {
            mNode = node;
            mWorkspace = workspace;
            mParent = parent;
            mIndent = indent;
            mIndex = index;
            mName = node.GetName();
            // A node named "-" is treated as a separator whatever type the node reports, and every
            // separator then shows the dash run instead of its real name.
            mType = (ScriptItemType)node.GetType();
            if (mName == "-") {
                mType = ScriptItemType.Separator;
            }
            if (mType == ScriptItemType.Separator) {
                mName = kSeparatorName;
            }
            mIsChecked = node.IsIncludedInMenu();
            this.UpdateCheckboxTooltip();

            mScriptNode = node;
            // Each status icon is one Image instance for the item's lifetime; later refreshes only
            // swap Source and Width, so a bound control keeps showing the same object.
            mTriangleIcon = new Image();
            mTriangleIcon.Width = 10;
            mTriangleIcon.Height = 10;

            mFullAccessIcon = new Image();
            mFullAccessIcon.Width = 16;
            mFullAccessIcon.Height = 16;
            mFullAccess = node.HasFullAccess();
            RefreshFullAccessIcon();

            mVisibleToSiriShortcutIcon = new Image();
            mVisibleToSiriShortcutIcon.Width = 16;
            mVisibleToSiriShortcutIcon.Height = 16;
            mVisibleToSiriShortcut = node.IsVisibleToSiriShortcut();
            RefreshSiriVisibilityIcon();

            mIsDirtyIcon = new Image();
            mIsDirtyIcon.Width = 8;
            mIsDirtyIcon.Height = 8;

            // Only folders read their expansion state and get a triangle image, and only
            // non-folders read the dirty flag here; the other image keeps no Source until a
            // refresh sets one.
            if (mType == ScriptItemType.Folder) {
                mIsExpanded = node.IsExpanded();
                RefreshTriangleIcon();
            } else { 
                mIsDirty  = node.IsDirty();
                RefreshIsDirtyIcon();
            }
        }

        /// <summary>
        /// Re-reads check state, dirty, full-access, shortcut visibility and name from the node,
        /// but not type or expansion. TextWidth is raised because the right margin depends on the
        /// flags just re-read.
        /// </summary>
        public void Redraw()
        {
            mIsChecked = mNode.IsIncludedInMenu();
            this.UpdateCheckboxTooltip();
            OnPropertyChanged("IsChecked");

            mIsDirty = mNode.IsDirty();
            RefreshIsDirtyIcon();

            mFullAccess = mNode.HasFullAccess();
            RefreshFullAccessIcon();

            mVisibleToSiriShortcut = mNode.IsVisibleToSiriShortcut();
            RefreshSiriVisibilityIcon();

            mName = mNode.GetName();
            OnPropertyChanged("TextWidth");
            OnPropertyChanged("scriptName");
        }

        /// <summary>
        /// The tooltip names the action a click would perform, so a checked item gets the "exclude"
        /// text and an unchecked one gets the "include" text.
        /// </summary>
        private void UpdateCheckboxTooltip()
        {
            if (mIsChecked) {
                mCheckboxTooltip = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceExcludeFromScriptMenuTooltip);
            }
            else {
                mCheckboxTooltip = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceIncludeInScriptMenuTooltip);
            }
            OnPropertyChanged("CheckboxTooltip");
        }

        public ScriptItem GetParent()
        {
            return mParent;
        }

        public int GetIndex()
        {
            return mIndex;
        }

        /// <summary>
        /// Asks the node each time, so the result follows the node rather than any list cached in
        /// this item.
        /// </summary>
        public IScriptNode[] GetChildren()
        {
            return mScriptNode.GetAllChildren();
        }

        private IScriptNode mScriptNode;
        public IScriptNode ScriptNode 
        { 
            get { return mScriptNode; } 
            set
            {
                mScriptNode = value;
            }
        }

        public int Indent { get { return mIndent; }}

        /// <summary>
        /// Builds a new spacer on every get, 16 pixels per indent level; indent 2 gives 32 pixels.
        /// </summary>
        public Image IndentImage
        {
            get
            {
                return new Image { Width = (mIndent * 16), Height = 16 };
            }
        }

        public string CheckboxTooltip
        {
            get { return mCheckboxTooltip; }
        }

        /// <summary>
        /// Updates local state only when the node already reports the requested value, meaning the
        /// node accepted the change. If IncludeInMenu(true) left the node excluded, the checkbox
        /// and tooltip keep their old state.
        /// </summary>
        public void SetChecked(bool value)
        {
            if (mScriptNode.IsIncludedInMenu() == value)
            {
                mIsChecked = value;
                this.UpdateCheckboxTooltip();
                OnPropertyChanged("IsChecked");
            }
        }

        public bool IsChecked
        {
            get { return mIsChecked; }
            set
            {
                // Resets the workspace timer and drops focus before any change to menu inclusion.
                mWorkspace.ResetTimer();
                mWorkspace.KillFocus(false);

                // An unselected node is changed alone. For a selected node the force-include or
                // force-exclude command goes through the workspace model, and the workspace
                // refreshes menu inclusion instead of this item setting mIsChecked.
                if (!mScriptNode.IsSelected())
                {
                    mScriptNode.IncludeInMenu(value);
                    SetChecked(value);
                }
                else
                {
                    if (value)
                    {
                        mWorkspace.GetWorkspaceModel().ExecuteCommand(ScriptNodeCommand.kForceIncludeInMenu);
                    }
                    else
                    {
                        mWorkspace.GetWorkspaceModel().ExecuteCommand(ScriptNodeCommand.kForceExcludeFromMenu);
                    }
                    mWorkspace.RefreshMenuIncludes();
                }
            }
        }

        /// <summary>
        /// The triangle sits in a 16-pixel band ending 16 pixels before the text, with both ends
        /// excluded. With indent 1 and no checkboxes, TextMarginLeft is 52, so x must lie strictly
        /// between 20 and 36.
        /// </summary>
        public bool IsOverTriangle(double x)
        {
            double triangleMinX = TextMarginLeft - 32;
            double triangleMaxX = TextMarginLeft - 16;
            if (x > triangleMinX && x < triangleMaxX)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The checkbox hit area is the first 24 pixels, with 24 itself included, and exists only
        /// in checkbox mode.
        /// </summary>
        public bool IsOverCheckbox(double x)
        {
            if (mShowCheckboxes && x <= 24)
            {
                return true;
            }
            return false;
        }

        public double TextMarginLeft
        {
            get
            {
                // Base 36, plus 16 per indent level, plus 20 in checkbox mode; indent 2 with
                // checkboxes gives 36 + 32 + 20 = 88.
                double marginLeft = 36 + mIndent*16;
                if (mShowCheckboxes)
                {
                    marginLeft += 20;
                }
                return marginLeft;
            }
        }

        public double TextMarginRight
        {
            get
            {
                var windowsOsVersion = System.Environment.OSVersion;

                double marginRight = 8;
                // The base margin is 12 on OS version 6.2 or later and 8 on earlier versions.
                if (windowsOsVersion.Version.Major > 6 || (windowsOsVersion.Version.Major == 6 && windowsOsVersion.Version.Minor >= 2))
                {
                    marginRight = 12;
                }

                // Each visible status icon widens the margin: 16 for full access, 16 for shortcut
                // visibility, 12 for dirty. On 6.2 with full access and dirty set, that is 12 + 16
                // + 12 = 40.
                if (mFullAccess)
                {
                    marginRight = marginRight + 16;
                }

                if (mVisibleToSiriShortcut)
                {
                    marginRight = marginRight + 16;
                }

                if (mIsDirty)
                {
                    marginRight = marginRight + 12;
                }
                return marginRight;
            }
        }

        /// <summary>
        /// The owner supplies the row width; only TextWidth depends on it, so only TextWidth is
        /// raised.
        /// </summary>
        public void SetItemWidth(double newWidth)
        {
            mItemWidth = newWidth;
            OnPropertyChanged("TextWidth");
        }

        public bool ShowCheckboxes
        {
            // Raises no change notification, so CheckboxVisibility and the TextWidth that depends
            // on TextMarginLeft are only re-read when some other notification fires, such as
            // SetItemWidth.
            set
            {
                mShowCheckboxes = value;
            }
        }
        public Visibility CheckboxVisibility
        {
            get
            {
                if (mShowCheckboxes)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public double TextWidth
        {
            get
            {
                // Width 300 with left margin 52 and right margin 12 gives 236, and a separator
                // gets 19 more, giving 255. A row narrower than its margins clamps to 0 rather
                // than going negative.
                double textWidth = mItemWidth - TextMarginLeft - TextMarginRight;
                if (mType == ScriptItemType.Separator) 
                {
                    textWidth += 19;                        
                }
                if (textWidth < 0) 
                {
                    textWidth = 0;
                }
                return textWidth;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Binding paths match these name strings, so a renamed property needs its string changed
        /// at every OnPropertyChanged call.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void RefreshTriangleIcon()
        {
            if (mIsExpanded)
            {
                // Relative pack URIs resolve to images embedded in the WindowsUI assembly.
                mTriangleIcon.Source = new BitmapImage(new Uri(@"/WindowsUI;component/Scripting/Icons/TriangleDownWin.png", UriKind.Relative));
            }
            else
            {
                mTriangleIcon.Source = new BitmapImage(new Uri(@"/WindowsUI;component/Scripting/Icons/TriangleRightWin.png", UriKind.Relative));
            }
        }

        public bool Expanded
        {
            get
            {
                return mIsExpanded;
            }

            // The node is expanded or collapsed before the local flag and triangle are updated. No
            // PropertyChanged is raised; the bound triangle Image changes through its Source.
            set
            {
                if (value)
                {
                    mNode.Expand();
                    mIsExpanded = true;
                }
                else
                {
                    mNode.Collapse();
                    mIsExpanded = false;
                }
                RefreshTriangleIcon();
            }
        }

        public ScriptItemType Type { get { return mType; } }

        private void RefreshSiriVisibilityIcon()
        {
            if (mVisibleToSiriShortcut)
            {
                mVisibleToSiriShortcutIcon.Source = new BitmapImage(new Uri(@"/WindowsUI;component/Scripting/Icons/DonatedScript.png", UriKind.Relative));
                mVisibleToSiriShortcutIcon.Width = 16;
            }
            else
            {
                // When the flag is off, the image gets an empty bitmap and is shrunk to a 1-pixel
                // width instead of being removed.
                mVisibleToSiriShortcutIcon.Source = new BitmapImage();
                mVisibleToSiriShortcutIcon.Width = 1;
            }
        }

        private void RefreshFullAccessIcon()
        {
            if (mFullAccess)
            {
                mFullAccessIcon.Source = new BitmapImage(new Uri(@"/WindowsUI;component/Scripting/Icons/GrantAccessWin.png", UriKind.Relative));
                mFullAccessIcon.Width = 16;
            }
            else
            {
                mFullAccessIcon.Source = new BitmapImage();
                mFullAccessIcon.Width = 1;
            }
        }

        public bool FullAccess 
        { 
            get
            {
                return mFullAccess;
            } 
            
            // Raises its notifications before refreshing the icon; the re-read of TextWidth
            // already sees the new flag because the field is set first.
            set
            {
                mFullAccess = value;
                OnPropertyChanged("FullAccess");
                OnPropertyChanged("FullAccessVisibility");
                OnPropertyChanged("TextWidth");
                RefreshFullAccessIcon();
            } 
        }

        public bool VisibleToSiriShortcut
        {
            get
            {
                return mVisibleToSiriShortcut;
            }

            // Same pattern as FullAccess: set the flag, notify the dependent bindings including
            // TextWidth, then swap the icon source.
            set
            {
                mVisibleToSiriShortcut = value;
                OnPropertyChanged("SiriShortcutVisibilityIcon");
                OnPropertyChanged("SiriShortcutVisibility");
                OnPropertyChanged("TextWidth");
                RefreshSiriVisibilityIcon();
            }
        }

        public Image FullAccessIcon
        {
            get 
            { 
                return mFullAccessIcon; 
            } 
        }

        public Visibility FullAccessVisibility
        {
            get 
            {
                if (mFullAccess)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            } 
        }

        public Image SiriShortcutVisibilityIcon
        {
            get
            {
                return mVisibleToSiriShortcutIcon;
            }
        }

        public Visibility SiriShortcutVisibility
        {
            get
            {
                if (mVisibleToSiriShortcut)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        private void RefreshIsDirtyIcon()
        {
            if (mIsDirty)
            {
                mIsDirtyIcon.Source = new BitmapImage(new Uri(@"/WindowsUI;component/Scripting/Icons/ScriptModifiedWin.png", UriKind.Relative));
            }
            else
            {
                // Unlike the other status icons, the dirty image keeps its fixed 8-pixel width
                // when cleared.
                mIsDirtyIcon.Source = new BitmapImage();
            }
        }

        public bool IsDirty
        {
            get
            {
                return mIsDirty;
            }

            // Only the local flag changes here; unlike Redraw, nothing is read from or written to
            // the node.
            set
            {
                mIsDirty = value;
                OnPropertyChanged("IsDirtyIcon");
                OnPropertyChanged("TextWidth");
                RefreshIsDirtyIcon();
            }
        }

        public Image IsDirtyIcon
        {
            get
            {
                return mIsDirtyIcon;
            }
        }

        public TextTrimming TrimmingType
        {
            get
            {
                // Separators show no ellipsis; every other type trims with a character ellipsis.
                if (mType == ScriptItemType.Separator)
                {
                    return TextTrimming.None;
                }
                else
                {
                    return TextTrimming.CharacterEllipsis;
                }
            }
        }

        public Visibility IconVisibility
        {
            get
            {
                if (mType == ScriptItemType.Separator)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        private string mName;

        public string scriptName
        {
            get
            {
                return mName;
            }

            // Assigning an unchanged name does not rename and only ends the node's rename with
            // true.
            set
            {
                if (mName != value) 
                {
                    // The type is re-read from the node before renaming, so a separator given a
                    // new name can become a script or folder again.
                    mType = (ScriptItemType)mNode.GetType();
                    // Local state changes only if the node accepts the rename; on failure the old
                    // name stays and nothing is raised. A new name of "-" turns the item into a
                    // separator showing the dash run.
                    if (mScriptNode.Rename(value))
                    {
                        if (value == "-")
                        { 
                            mType = ScriptItemType.Separator;
                            mName = kSeparatorName;
                        }
                        else
                        {
                            mName = value;
                        }
                        // Type, and therefore icon, visibility, trimming and width, may all have
                        // changed, so each is raised along with the name.
                        OnPropertyChanged("Icon");
                        OnPropertyChanged("IconVisibility");
                        OnPropertyChanged("TrimmingType");
                        OnPropertyChanged("TextWidth");
                        OnPropertyChanged("scriptName");
                    }
                }
                else
                {
                    mScriptNode.EndRename(true);
                }
            }
        }

        public Image Triangle
        {
            get 
            { 
                return mTriangleIcon; 
            }
        }

        /// <summary>
        /// A new Image is built on every get, so each Icon notification hands the binding a fresh
        /// control. Scripts and folders get their bitmaps, separators a 1-pixel empty image, and
        /// any other type a 16x16 image with no source.
        /// </summary>
        public Image Icon
        {
            get
            {
                Image icon = new Image();
                icon.Width = 16;
                icon.Height = 16;
                                
                if (mType == ScriptItemType.Script)
                {
                    icon.Source = new BitmapImage(new Uri(@"/WindowsUI;component/Scripting/Icons/scriptWin.png", UriKind.Relative));
                }
                else if (mType == ScriptItemType.Folder)
                {
                    icon.Source = new BitmapImage(new Uri(@"/WindowsUI;component/Scripting/Icons/FolderWin.png", UriKind.Relative));
                }
                else if (mType == ScriptItemType.Separator)
                {
                    icon.Width = 1;
                }

                return icon;
            }
        }
    }
}
