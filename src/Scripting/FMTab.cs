using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// One tab of an FMTabControl: a label, a box for renaming it in place and a close button.
    /// </summary>
    public class FMTab : Border
    {
        public class TabEventArgs : EventArgs
        {
            public TabEventArgs(int index, bool deleteFromList = false)
            {
                Index = index;
                DeleteFromList = deleteFromList;
            }

            /// <summary>
            /// The tab's position in the bar, or -1 when the event concerns no single tab.
            /// </summary>
            public int Index { get; private set; }

            /// <summary>
            /// True when a closed tab's script view was closed too, so the script list must be
            /// rebuilt.
            /// </summary>
            public bool DeleteFromList { get; private set; }
        }

        protected TextBlock label = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 4, 0) };
        public TextBox tabName = new TextBox { Visibility = Visibility.Collapsed, MinWidth = 80, VerticalAlignment = VerticalAlignment.Center };
        protected Button closeButton = new Button { Content = "\u00D7", Focusable = false, Padding = new Thickness(3, 0, 3, 0), BorderThickness = new Thickness(0), Background = Brushes.Transparent };

        public FMTab()
        {
            DockPanel panel = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(closeButton, Dock.Right);
            panel.Children.Add(closeButton);
            panel.Children.Add(tabName);
            panel.Children.Add(label);
            Child = panel;
            Height = 24;
            MinWidth = 60;
            MaxWidth = 240;
            BorderThickness = new Thickness(1, 1, 1, 2);
            BorderBrush = SystemColors.ActiveBorderBrush;
            Margin = new Thickness(0, 0, -1, 0);

            closeButton.Click += delegate { if (Owner != null) Owner.OnTabCloseClicked(this); };
            MouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs e)
            {
                if (Owner == null || tabName.IsVisible)
                    return;
                if (e.ClickCount == 2)
                    Owner.OnTabDoubleClicked(this);
                else
                    Owner.OnTabClicked(this);
            };
        }

        /// <summary>
        /// The position of the tab in its bar; the control renumbers the tabs after each change.
        /// </summary>
        public int Index { get; set; }

        public FMTabControl Owner { get; set; }

        public virtual string Title
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Shows the tab as the active one or not, and its title as it now stands.
        /// </summary>
        public virtual void Refresh(bool isActive)
        {
            label.Text = Title;
            ToolTip = Title;
            Background = isActive ? SystemColors.WindowBrush : SystemColors.ControlBrush;
        }
    }

    /// <summary>
    /// A tab of the script workspace: shows one ScriptView and renames its script in place.
    /// </summary>
    public class FMScriptTab : FMTab
    {
        private ScriptView mScriptView;
        private bool mDrawBlueLine;
        private bool mPreview;
        private bool mInRename;

        public FMScriptTab(ScriptView scriptView)
        {
            mScriptView = scriptView;
            label.Text = Title;
            tabName.KeyDown += tabName_KeyDown;
            tabName.LostKeyboardFocus += delegate { CommitRename(); };
        }

        public ScriptView ScriptView
        {
            get { return mScriptView; }
        }

        public override string Title
        {
            get { return mScriptView.TabName; }
        }

        /// <summary>
        /// The blue line under the tab marks the tab whose script list row is being revealed.
        /// </summary>
        public bool drawBlueLine
        {
            get { return mDrawBlueLine; }
            set
            {
                mDrawBlueLine = value;
                BorderBrush = value ? Brushes.RoyalBlue : SystemColors.ActiveBorderBrush;
            }
        }

        /// <summary>
        /// A preview tab shows a script that the user only looked at; its title is in italics and
        /// the next preview replaces it.
        /// </summary>
        public bool Preview
        {
            get { return mPreview; }
            set
            {
                mPreview = value;
                label.FontStyle = value ? FontStyles.Italic : FontStyles.Normal;
            }
        }

        public bool IsClosing { get; set; }

        public bool IsRenaming
        {
            get { return mInRename; }
        }

        /// <summary>
        /// Opens the rename box over the title, holding the current name, all selected.
        /// </summary>
        public void BeginRename()
        {
            mInRename = true;
            tabName.Text = Title;
            // Emptying the undo stack keeps an earlier rename's text from being undone into this
            // one; the workspace's Undo command reads CanUndo while the box is open.
            tabName.UndoLimit = 0;
            tabName.UndoLimit = -1;
            label.Visibility = Visibility.Collapsed;
            tabName.Visibility = Visibility.Visible;
            tabName.SelectAll();
            tabName.Focus();
            Keyboard.Focus(tabName);
        }

        /// <summary>
        /// Ends the rename: a new name that the script accepts renames it and raises TabRenamed;
        /// an unchanged or refused name raises TabNotRenamed.
        /// </summary>
        public void CommitRename()
        {
            if (!mInRename)
                return;
            // The rename ends before the script is asked: the message about a refused name takes
            // the focus from the box, and that lost focus must not commit a second time.
            mInRename = false;
            string name = tabName.Text.Trim();
            bool renamed = name.Length > 0 && name != mScriptView.TabName
                && mScriptView.GetScriptView().ValidateName(name, true) && mScriptView.SetName(name);
            EndRename(renamed);
        }

        private void EndRename(bool renamed)
        {
            mInRename = false;
            tabName.Visibility = Visibility.Collapsed;
            label.Visibility = Visibility.Visible;
            label.Text = Title;
            if (Owner != null)
                Owner.OnTabRenameEnded(this, renamed);
        }

        private void tabName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                CommitRename();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                if (mInRename)
                    EndRename(false);
                e.Handled = true;
            }
        }
    }
}
