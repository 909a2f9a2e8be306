/*
 * Hosts a field picker, a layout object tree and an add-on view as tabs of one tool window, and
 * passes callers' requests straight through to the matching child control. Showing a part means
 * selecting its tab by index. A part counts as visible only when the window is shown and its tab
 * is selected. Models are attached and detached per tab through the Set...Model and Disconnect...
 * calls, and CommitEditing reaches only the selected tab.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WindowsUI.LayoutObjectTree;
using WindowsUI.FieldPicker;
using WindowsUI.Addon;

namespace WindowsUI.DocumentWorkspace
{
    /// <summary>
    /// Interaction logic for ObjectsPaneWindow.xaml
    /// </summary>
    public partial class ObjectsPaneWindow : FMWindow
	{
		/// <summary>
		/// These indexes are compared with tabControl.SelectedIndex, so they must follow the order
		/// of the tabs in the tab control.
		/// </summary>
		private const int FieldPickerTabIndex = 0;
		private const int LayoutObjectTreeTabIndex = 1;
		private const int AddonTabIndex = 2;

		public ObjectsPaneWindow() : base(WindowTitleBarOptionEnum.Close, true, true, false, null)
		{
			InitializeComponent();
		}

		#region FieldPicker

		public void ShowFieldPicker()
		{
			tabControl.SelectedIndex = FieldPickerTabIndex;
		}

		public bool IsFieldPickerVisible()
		{
			// Returns false while the window is hidden, even if the field picker tab is the
			// selected one.
			return (this.IsVisible && (tabControl.SelectedIndex == FieldPickerTabIndex));
		}

		public void SetFieldPickerModel(IFieldPickerManagedModel model)
		{
			fieldPicker.SetModel(model);
		}

		public void DisconnectFieldPickerModel()
		{
			fieldPicker.Disconnect();
		}

		public void UpdateFieldPicker()
		{
			fieldPicker.NotifyWindowChange();
		}

		public void CreateNewField()
		{
			fieldPicker.CreateNewField();
		}

		#endregion



		#region LayoutObjectTree

		public void ShowLayoutObjectTree()
		{
			tabControl.SelectedIndex = LayoutObjectTreeTabIndex;
		}

		public bool IsLayoutObjectTreeVisible()
		{
			return (this.IsVisible && (tabControl.SelectedIndex == LayoutObjectTreeTabIndex));
		}

		public void SetLayoutObjectTreeModel(ILayoutObjectTreeModel model)
		{
			layoutObjectTree.SetModel(model);
		}

		public void DisconnectLayoutObjectTreeModel()
		{
			layoutObjectTree.Disconnect();
		}

		public void RebuildLayoutObjectTree()
		{
			layoutObjectTree.RebuildTree();
		}

		public void RefreshLayoutObjectTreeItems(ulong[] keys)
		{
			layoutObjectTree.RefreshItems(keys);
		}

		public void RefreshLayoutObjectTreeItemsVisibility(ulong[] keys)
		{
			layoutObjectTree.RefreshVisibility(keys);
		}

		public void SetLayoutObjectTreeSelection(ulong[] keys)
		{
			layoutObjectTree.SetSelection(keys);
		}

		#endregion

		#region Addon

		public void ShowAddonTab()
		{
			tabControl.SelectedIndex = AddonTabIndex;
		}

		public bool IsAddonTabVisible()
		{
			return (this.IsVisible && (tabControl.SelectedIndex == AddonTabIndex));
		}

		public void SetAddonModel(IAddonSourceModel model)
		{
			addonTab.SetAddonModel(model);
		}

		public void RebuildAddonComponentsView()
		{
			addonTab.RefreshUIForAddonChanged();
		}

		public void CommitEditing()
		{
			// Only the selected tab's control commits, so an edit open in another tab stays
			// uncommitted. A SelectedIndex of -1, meaning no tab is selected, falls to default and
			// does nothing.
			switch (this.tabControl.SelectedIndex)
			{
				case FieldPickerTabIndex:
					fieldPicker.CommitEditing();
					break;
				case LayoutObjectTreeTabIndex:
					layoutObjectTree.CommitEditing();
					break;
				case AddonTabIndex:
					addonTab.CommitEditing();
					break;
				default:
					break;
			}
		}

		public void DisconnectAddonModel()
		{
			addonTab.Disconnect();
		}

		#endregion

		private void ObjectsPaneWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			//Make sure any other tool/keyboard shortcut (e.g. Ctrl+C) will work.
			this.Focus();
            // Marking the click handled stops it from routing further once focus has moved to the
            // window.
            e.Handled = true;
		}

		private void tabControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Each template part is looked up by name and changed only if found, so a template
			// that lacks one of them is left as it is.
			ContentPresenter presenter = tabControl.Template.FindName("PART_SelectedContentHost", tabControl) as ContentPresenter;
			if (presenter != null)
			{
				presenter.Margin = new Thickness(0);
			}

			Border contentPanel = tabControl.Template.FindName("ContentPanel", tabControl) as Border;
			if (contentPanel != null)
			{
				// The content border gets no right edge: left, top and bottom are 1 and right is
				// 0.
				contentPanel.BorderThickness = new Thickness(1.0, 1.0, 0.0, 1.0);
			}

			TabPanel tabHeader = tabControl.Template.FindName("HeaderPanel", tabControl) as TabPanel;
			if (tabHeader != null)
			{
				tabHeader.Margin = new Thickness(11, 2, 2, 0);
			}
		}
	}
}
