/*
 * Shows the installed add-ons either as a tree or as tiles, switching their visibility from the
 * checked view button and storing that choice in the model. SetAddonModel hands the model to both
 * views and joins the pane to the static event center when a model first arrives; Disconnect
 * commits any rename, leaves the center and clears the views. The mRefreshing flag separates
 * rebuilds the pane starts itself from ones the tree starts after a rename or uninstall, and only
 * the latter are broadcast.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI.Addon
{
	/// <summary>
	/// The Add-ons tab of the objects pane: the installed add-ons as a list (AddonTreeView) or as
	/// tiles (AddonTileView); the model remembers which one is shown.
	/// All open panes share one AddonEventCenter, so a change made in one refreshes them all.
	/// </summary>
	public partial class AddonPane : UserControl
	{
		private const int kTreeView = 0;
		private const int kTileView = 1;

		private static readonly AddonEventCenter EventCenter = new AddonEventCenter();

		private IAddonSourceModel mModel;
		private bool mRefreshing;

		public AddonPane()
		{
			InitializeComponent();
			addonTileView.OwnerPane = this;
			treeViewButton.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kAddonViewButtonTooltipListStrID);
			tileViewButton.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kAddonViewButtonTooltipTilesStrID);
			installButton.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kInstallAddonTitleStrID);
			addonTreeView.TreeRebuilt += addonTreeView_TreeRebuilt;
		}

		public void SetAddonModel(IAddonSourceModel model)
		{
			// Only the step from no model to a model registers, so setting another model later
			// does not call RegisterObserver a second time.
			if (mModel == null && model != null)
			{
				EventCenter.RegisterObserver(this);
			}
			mModel = model;
			addonTreeView.Model = model;
			addonTileView.AddonInfoModel = model;
			// Set while a button is checked here, so that if ViewButton_Checked is raised it does
			// not write the stored view back to the model.
			mRefreshing = true;
			if (model != null && model.ReadAddonActiveView() == kTileView)
			{
				tileViewButton.IsChecked = true;
			}
			else
			{
				// A null model, or any stored value other than kTileView, shows the tree.
				treeViewButton.IsChecked = true;
			}
			mRefreshing = false;
			RefreshUIForAddonChanged();
		}

		public void Disconnect()
		{
			// Runs before the model is dropped, so a rename still being typed reaches the model.
			CommitEditing();
			EventCenter.UnregisterObserver(this);
			mModel = null;
			addonTreeView.Model = null;
			addonTileView.AddonInfoModel = null;
			RefreshUIForAddonChanged();
		}

		public void RefreshUIForAddonChanged()
		{
			// RebuildTree raises TreeRebuilt; with the flag set the handler does not broadcast, so
			// a refresh does not start another round of refreshes.
			mRefreshing = true;
			addonTreeView.RebuildTree();
			mRefreshing = false;
			addonTileView.LoadAddons();
		}

		public void RefreshUIForAddonChangedTileViewOnly()
		{
			addonTileView.LoadAddons();
		}

		public void CommitEditing()
		{
			addonTreeView.CommitEditing();
		}

		/// <summary>
		/// A row renamed or uninstalled in the tree rebuilds the tree; the other views follow.
		/// </summary>
		private void addonTreeView_TreeRebuilt(object sender, EventArgs e)
		{
			if (!mRefreshing)
			{
				EventCenter.NotifyChanged("RefreshUI");
			}
		}

		private void ViewButton_Checked(object sender, RoutedEventArgs e)
		{
			bool showTiles = tileViewButton.IsChecked == true;
			addonTreeView.Visibility = showTiles ? Visibility.Collapsed : Visibility.Visible;
			addonTileView.Visibility = showTiles ? Visibility.Visible : Visibility.Collapsed;
			if (!mRefreshing)
			{
				// Only a switch made by the user is saved.
				mModel?.WriteAddonActiveView(showTiles ? kTileView : kTreeView);
			}
		}

		private void AddonPane_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
			{
				mModel?.AddonTabSelected();
			}
		}

		private void installButton_Click(object sender, RoutedEventArgs e)
		{
			// The panes are told only when the install UI reports a change.
			if (mModel != null && mModel.ShowInstallAddonUI())
			{
				EventCenter.NotifyChanged("RefreshUI");
			}
		}

		private void marketplaceButton_Click(object sender, RoutedEventArgs e)
		{
			mModel?.GotoMarketplace();
		}

		private void HelpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			mModel?.ShowContextualHelp();
		}
	}
}
