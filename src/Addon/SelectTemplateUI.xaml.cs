/*
 * Shows a dialog where the user picks one add-on from the collection view and records that choice
 * in the add-on model. The constructor connects the view to this window and to the model before it
 * loads the add-ons. OK, or a left double-click on a list item, passes the selected add-on's ID to
 * the model and closes with a true result. Cancel closes with false.
 */
namespace WindowsUI.Addon
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using WindowsUI.Common;

	public partial class SelectTemplateUI : FMWindow
	{
		private IAddonSourceModel mModel;
		private const int IDD_SELECT_TEMPLATE = 1451;
		public SelectTemplateUI(IAddonSourceModel model)
			: base(IDD_SELECT_TEMPLATE, true, true, false)
		{
			this.mModel = model;
			this.InitializeComponent();
			this.AddonCollectionView.OwnerPane = this;
			this.AddonCollectionView.AddonInfoModel = mModel;
			this.AddonCollectionView.LoadAddons(); // must be called last
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.AddonCollectionView.AddonCollection.MouseDoubleClick += CustomApps_MouseDoubleClick;
		}

		private void CustomApps_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				// Only double-clicks that land inside a ListViewItem confirm, so a double-click on
				// empty list space does nothing.
				if (Helper.FindVisualAncestor<ListViewItem>(e.OriginalSource as UIElement) != null)
				{
					IDOK_Click(sender, e);
				}
			}
		}

		private void IDCANCEL_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void IDOK_Click(object sender, RoutedEventArgs e)
		{
			// With nothing selected, OK leaves the dialog open, and the model is not touched.
			if (this.AddonCollectionView.AddonCollection.SelectedIndex >= 0)
			{
				AddonRepresentation addonRepresentation = this.AddonCollectionView.AddonCollection.SelectedItems[0] as AddonRepresentation;
				if (addonRepresentation != null)
				{
					this.AddonCollectionView.AddonInfoModel.SetToBeInstalledAddonID(addonRepresentation.addonID);
					this.DialogResult = true;
					this.Close();
				}
			}
		}
	}
}
