using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// A strip of FMTab tabs. It raises an event for each change of the tabs; the subclass decides
    /// what the tabs show.
    /// </summary>
    public class FMTabControl : UserControl
    {
        public delegate void TabActivatedEventHandler(object sender, FMTab.TabEventArgs e);
        public delegate void TabDeactivatedEventHandler(object sender, FMTab.TabEventArgs e);
        public delegate void TabRenamingEventHandler(object sender, FMTab.TabEventArgs e);
        public delegate void TabRenamedEventHandler(object sender, FMTab.TabEventArgs e);
        public delegate void TabNotRenamedEventHandler(object sender, FMTab.TabEventArgs e);
        public delegate void TabClosingEventHandler(object sender, FMTab.TabEventArgs e);
        public delegate void TabClosedEventHandler(object sender, FMTab.TabEventArgs e);
        public delegate void TabRevealEventHandler(object sender, FMTab.TabEventArgs e);
        public delegate void TabRefreshEventHandler(object sender, FMTab.TabEventArgs e);
        public delegate void TabRevealActiveHandler(object sender, FMTab.TabEventArgs e);

        public event TabActivatedEventHandler TabActivated;
        public event TabDeactivatedEventHandler TabDeactivated;
        public event TabRenamingEventHandler TabRenaming;
        public event TabRenamedEventHandler TabRenamed;
        public event TabNotRenamedEventHandler TabNotRenamed;
        public event TabClosingEventHandler TabClosing;
        public event TabClosedEventHandler TabClosed;
        public event TabRevealEventHandler TabReveal;
        public event TabRefreshEventHandler TabRefresh;
        public event TabRevealActiveHandler TabRevealActive;

        protected List<FMTab> mTabs = new List<FMTab>();
        protected StackPanel mStrip = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };

        public FMTabControl()
        {
            Content = new ScrollViewer
            {
                Content = mStrip,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                VerticalScrollBarVisibility = ScrollBarVisibility.Disabled
            };
            MinHeight = 24;
        }

        protected void RaiseTabActivated(int index) { if (TabActivated != null) TabActivated(this, new FMTab.TabEventArgs(index)); }
        protected void RaiseTabDeactivated(int index) { if (TabDeactivated != null) TabDeactivated(this, new FMTab.TabEventArgs(index)); }
        protected void RaiseTabRenaming(int index) { if (TabRenaming != null) TabRenaming(this, new FMTab.TabEventArgs(index)); }
        protected void RaiseTabRenamed(int index) { if (TabRenamed != null) TabRenamed(this, new FMTab.TabEventArgs(index)); }
        protected void RaiseTabNotRenamed(int index) { if (TabNotRenamed != null) TabNotRenamed(this, new FMTab.TabEventArgs(index)); }
        protected void RaiseTabClosing(int index) { if (TabClosing != null) TabClosing(this, new FMTab.TabEventArgs(index)); }
        protected void RaiseTabClosed(int index, bool deleteFromList) { if (TabClosed != null) TabClosed(this, new FMTab.TabEventArgs(index, deleteFromList)); }
        protected void RaiseTabReveal(int index) { if (TabReveal != null) TabReveal(this, new FMTab.TabEventArgs(index)); }
        protected void RaiseTabRefresh(int index) { if (TabRefresh != null) TabRefresh(this, new FMTab.TabEventArgs(index)); }
        protected void RaiseTabRevealActive(int index) { if (TabRevealActive != null) TabRevealActive(this, new FMTab.TabEventArgs(index)); }

        // What the tabs report back to their bar.
        public virtual void OnTabClicked(FMTab tab) { }
        public virtual void OnTabDoubleClicked(FMTab tab) { }
        public virtual void OnTabCloseClicked(FMTab tab) { }
        public virtual void OnTabRenameEnded(FMTab tab, bool renamed)
        {
            if (renamed)
                RaiseTabRenamed(tab.Index);
            else
                RaiseTabNotRenamed(tab.Index);
        }
    }

    /// <summary>
    /// The tab bar of the script workspace. Each tab holds one ScriptView; the bar keeps the host
    /// model told which view is selected, which is the preview, and which views sit in tabs.
    /// </summary>
    public class FMScriptTabControl : FMTabControl
    {
        private IEditWorkspaceManagedModel mWorkspaceModel;
        private EditWorkspace mWorkspace;
        private int mActiveIndex = -1;

        /// <summary>
        /// Set while the window closes, so the tabs leave the model's views alone.
        /// </summary>
        public bool mIsWindowClosing;

        public FMScriptTabControl()
        {
            ActivateAfterDelete = true;
        }

        public void Init(IEditWorkspaceManagedModel workspaceModel, IScripting scriptingModel, WorkspaceType workspaceType, EditWorkspace workspace)
        {
            mWorkspaceModel = workspaceModel;
            mWorkspace = workspace;
        }

        /// <summary>
        /// In special tab mode a new tab is a preview: it replaces the previous preview tab.
        /// </summary>
        public bool IsSpecialTabMode { get; set; }

        /// <summary>
        /// When the active tab is deleted, its neighbour is activated unless this is false.
        /// </summary>
        public bool ActivateAfterDelete { get; set; }

        /// <summary>
        /// Tabs are not dragged in this bar, so this stays false.
        /// </summary>
        public bool IsDragging { get; private set; }

        public int TabCount
        {
            get { return mTabs.Count; }
        }

        public FMScriptTab ActiveTab
        {
            get { return mActiveIndex >= 0 && mActiveIndex < mTabs.Count ? (FMScriptTab)mTabs[mActiveIndex] : null; }
        }

        public List<FMTab> GetAllTabs()
        {
            return new List<FMTab>(mTabs);
        }

        public FMTab FindTab(string key)
        {
            foreach (FMTab tab in mTabs)
            {
                if (((FMScriptTab)tab).ScriptView.Key == key)
                    return tab;
            }
            return null;
        }

        /// <summary>
        /// Adds a tab at the end and, when asked or when it is a preview, makes it active (with
        /// TabDeactivated for the old tab and TabActivated for the new one) and scrolls it into sight.
        /// </summary>
        public void AddTab(FMTab tab, bool activate, bool bringIntoView = true)
        {
            FMScriptTab scriptTab = (FMScriptTab)tab;
            if (IsSpecialTabMode)
                KillPreviewTab();

            IScriptView view = scriptTab.ScriptView.GetScriptView();
            view.SetInTab(true);
            if (IsSpecialTabMode)
            {
                scriptTab.Preview = true;
                mWorkspaceModel.SetPreviewScriptView(view);
            }

            tab.Owner = this;
            tab.ContextMenu = CreateTabMenu(tab);
            mTabs.Add(tab);
            mStrip.Children.Add(tab);
            Renumber();

            if (activate || IsSpecialTabMode)
                ActivateTab(tab.Index);
            if (bringIntoView)
                tab.BringIntoView();
        }

        /// <summary>
        /// Removes a tab. closeScriptView also closes its view in the model, and TabClosed then
        /// asks for the script list to be rebuilt.
        /// </summary>
        public void DeleteTab(FMTab tab, bool closeScriptView)
        {
            int index = mTabs.IndexOf(tab);
            if (index < 0)
                return;
            bool wasActive = index == mActiveIndex;
            RaiseTabClosing(index);

            FMScriptTab scriptTab = (FMScriptTab)tab;
            IScriptView view = scriptTab.ScriptView.GetScriptView();
            mTabs.RemoveAt(index);
            mStrip.Children.Remove(tab);
            if (mActiveIndex > index || wasActive)
                mActiveIndex = wasActive ? -1 : mActiveIndex - 1;
            Renumber();

            if (!mIsWindowClosing)
            {
                view.SetInTab(false);
                if (mWorkspaceModel.IsPreviewScriptView(view))
                    mWorkspaceModel.SetPreviewScriptView(null);
                if (closeScriptView)
                    mWorkspaceModel.CloseScriptView(view);
            }
            RaiseTabClosed(index, closeScriptView);

            if (wasActive && ActivateAfterDelete && mTabs.Count > 0)
                ActivateTab(index < mTabs.Count ? index : mTabs.Count - 1);
        }

        public void DeleteAllTabs()
        {
            foreach (FMTab tab in mTabs)
            {
                IScriptView view = ((FMScriptTab)tab).ScriptView.GetScriptView();
                view.SetInTab(false);
                if (!mIsWindowClosing)
                    mWorkspaceModel.CloseScriptView(view);
            }
            mTabs.Clear();
            mStrip.Children.Clear();
            mActiveIndex = -1;
            mWorkspaceModel.SetPreviewScriptView(null);
            RaiseTabClosed(-1, false);
        }

        /// <summary>
        /// Makes the tab at index the active one, telling the model and raising TabDeactivated for
        /// the tab that was active and TabActivated for the new one.
        /// </summary>
        public void ActivateTab(int index)
        {
            if (index < 0 || index >= mTabs.Count)
                return;
            if (ActiveTab != null && mActiveIndex != index)
                DeactivateTab(mActiveIndex);
            SwitchToTab(index);
            RaiseTabActivated(index);
        }

        /// <summary>
        /// Makes the tab at index the active one without raising any event; the caller loads its
        /// script.
        /// </summary>
        public void SwitchToTab(int index)
        {
            if (index < 0 || index >= mTabs.Count)
                return;
            mActiveIndex = index;
            mWorkspaceModel.SetSelectedScriptView(ActiveTab.ScriptView.GetScriptView());
            InvalidateVisual();
        }

        /// <summary>
        /// Raises TabDeactivated for the tab at index; when it is the active tab, no tab is active
        /// afterwards.
        /// </summary>
        public void DeactivateTab(int index)
        {
            if (index < 0 || index >= mTabs.Count)
                return;
            RaiseTabDeactivated(index);
            if (index == mActiveIndex)
            {
                mActiveIndex = -1;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Activates the given tab; outside special tab mode the preview becomes a normal view.
        /// Returns false when the tab is not in this bar.
        /// </summary>
        public bool SelectTab(FMTab tab)
        {
            int index = tab == null ? -1 : mTabs.IndexOf(tab);
            if (index < 0)
                return false;
            if (!IsSpecialTabMode)
                PromotePreview();
            ActivateTab(index);
            return true;
        }

        public void SelectNextTab()
        {
            if (mTabs.Count > 0)
                SelectTab(mTabs[(mActiveIndex + 1) % mTabs.Count]);
        }

        public void SelectPreviousTab()
        {
            if (mTabs.Count > 0)
                SelectTab(mTabs[(mActiveIndex - 1 + mTabs.Count) % mTabs.Count]);
        }

        public void RenameActiveTab()
        {
            FMScriptTab tab = ActiveTab;
            if (tab == null || tab.IsRenaming || !tab.ScriptView.GetScript().StartEditing())
                return;
            RaiseTabRenaming(tab.Index);
            tab.BeginRename();
        }

        /// <summary>
        /// Takes each tab's title again from its script.
        /// </summary>
        public void RefreshNames()
        {
            foreach (FMTab tab in mTabs)
            {
                FMScriptTab scriptTab = (FMScriptTab)tab;
                if (!scriptTab.IsRenaming)
                {
                    IScript script = scriptTab.ScriptView.GetScript();
                    if (script != null)
                        scriptTab.ScriptView.TabName = script.GetName();
                }
            }
            InvalidateVisual();
        }

        /// <summary>
        /// The workspace changes a view's tab name or the model's preview view and then asks the
        /// bar to redraw: each tab shows its name as it now stands, and is a preview tab only
        /// while the model says so.
        /// </summary>
        public new void InvalidateVisual()
        {
            foreach (FMTab tab in mTabs)
            {
                FMScriptTab scriptTab = (FMScriptTab)tab;
                scriptTab.Preview = mWorkspaceModel.IsPreviewScriptView(scriptTab.ScriptView.GetScriptView());
                tab.Refresh(tab.Index == mActiveIndex);
            }
            base.InvalidateVisual();
        }

        /// <summary>
        /// The active preview tab becomes a normal tab, and the model has no preview any more.
        /// </summary>
        public void PromotePreview()
        {
            foreach (FMTab tab in mTabs)
                ((FMScriptTab)tab).Preview = false;
            mWorkspaceModel.SetPreviewScriptView(null);
        }

        /// <summary>
        /// Drops the tabs whose view the model no longer has.
        /// </summary>
        public void ValidateTabs(IScriptView[] views)
        {
            HashSet<string> keys = new HashSet<string>();
            foreach (IScriptView view in views)
                keys.Add(view.GetKey());
            foreach (FMTab tab in GetAllTabs())
            {
                if (!keys.Contains(((FMScriptTab)tab).ScriptView.Key))
                    DeleteTab(tab, false);
            }
            RefreshNames();
        }

        /// <summary>
        /// Builds the tabs of the views the model kept from the last session and activates the
        /// selected one, or else the last.
        /// </summary>
        public void InitializeTabList(IScriptView[] views)
        {
            int selected = -1;
            foreach (IScriptView view in views)
            {
                if (FindTab(view.GetKey()) != null)
                    continue;
                AddTab(new FMScriptTab(new ScriptView(view, mWorkspace)), false, false);
                if (mWorkspaceModel.IsSelectedScriptView(view))
                    selected = mTabs.Count - 1;
            }
            if (mTabs.Count > 0)
                ActivateTab(selected >= 0 ? selected : mTabs.Count - 1);
        }

        public override void OnTabClicked(FMTab tab)
        {
            if (tab.Index == mActiveIndex)
                RaiseTabRevealActive(tab.Index);
            else
                SelectTab(tab);
        }

        public override void OnTabDoubleClicked(FMTab tab)
        {
            SelectTab(tab);
            RenameActiveTab();
        }

        /// <summary>
        /// The close button closes the tab's script through the window's Close command, which
        /// asks the script first.
        /// </summary>
        public override void OnTabCloseClicked(FMTab tab)
        {
            if (tab.Index != mActiveIndex)
                SelectTab(tab);
            if (ApplicationCommands.Close.CanExecute(null, this))
                ApplicationCommands.Close.Execute(null, this);
        }

        /// <summary>
        /// The tab's own menu, the only place that raises TabReveal and TabRefresh, with the items
        /// of the older tab bar: reveal its script in the list (the host first selects it in its
        /// tree), rename it, check it for problems (its steps are rebuilt with the problem steps
        /// marked), or close it.
        /// </summary>
        private ContextMenu CreateTabMenu(FMTab tab)
        {
            ContextMenu menu = new ContextMenu();
            MenuItem reveal = new MenuItem { Header = "Reveal in Script List" };
            reveal.Click += delegate
            {
                ((FMScriptTab)tab).ScriptView.GetScriptView().RevealInTree();
                RaiseTabReveal(tab.Index);
            };
            MenuItem rename = new MenuItem { Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuFileRenameScriptID) };
            rename.Click += delegate { OnTabDoubleClicked(tab); };
            MenuItem checkForProblems = new MenuItem { Header = "Check for Problems" };
            checkForProblems.Click += delegate
            {
                if (!SelectTab(tab))
                    return;
                ((FMScriptTab)tab).ScriptView.GetScriptView().SetHighlightProblems(true);
                RaiseTabRefresh(tab.Index);
            };
            MenuItem close = new MenuItem { Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceCloseScriptTab) };
            close.Click += delegate { OnTabCloseClicked(tab); };
            menu.Items.Add(reveal);
            menu.Items.Add(rename);
            menu.Items.Add(checkForProblems);
            menu.Items.Add(new Separator());
            menu.Items.Add(close);
            // Checking for problems needs access to the script.
            menu.Opened += delegate { checkForProblems.IsEnabled = ((FMScriptTab)tab).ScriptView.GetScript().HasAccess(); };
            return menu;
        }

        private void KillPreviewTab()
        {
            foreach (FMTab tab in mTabs)
            {
                if (mWorkspaceModel.IsPreviewScriptView(((FMScriptTab)tab).ScriptView.GetScriptView()))
                {
                    DeleteTab(tab, true);
                    return;
                }
            }
        }

        private void Renumber()
        {
            for (int i = 0; i < mTabs.Count; ++i)
                mTabs[i].Index = i;
            RefreshNames();
        }
    }
}
