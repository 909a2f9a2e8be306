using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WindowsUI.Addon
{
	/// <summary>
	/// One add-on tile.
	/// </summary>
	public class AddonRepresentation
	{
		public AddonRepresentation(AddonInfo info)
		{
			Info = info;
		}

		public AddonInfo Info { get; private set; }
		public string addonID => Info.mAddonID;
		public string Name => Info.mName;
		public string Description => Info.mDescription;
		public string Category => Info.mCategory;

		/// <summary>
		/// The add-on's icon, or null when it has none.
		/// </summary>
		public ImageSource Icon
		{
			get
			{
				if (Info.mIcon == null || Info.mIcon.Length == 0)
				{
					return null;
				}
				BitmapImage bmp = new BitmapImage();
				bmp.BeginInit();
				bmp.StreamSource = new MemoryStream(Info.mIcon);
				bmp.CacheOption = BitmapCacheOption.OnLoad;
				bmp.DecodePixelWidth = 48;
				bmp.EndInit();
				return bmp;
			}
		}
	}

	/// <summary>
	/// Add-ons as tiles grouped by category: inside the add-on pane the installed ones, in the
	/// Select Template dialog the ones that can be installed, of which it uses the selected tile.
	/// </summary>
	public partial class AddonTileView : UserControl
	{
		private readonly ObservableCollection<AddonRepresentation> mAddons = new ObservableCollection<AddonRepresentation>();

		public AddonTileView()
		{
			InitializeComponent();
			ListCollectionView view = new ListCollectionView(mAddons);
			view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
			AddonCollection.ItemsSource = view;
		}

		/// <summary>
		/// The pane or window that shows this view; LoadAddons lists the installed add-ons when it
		/// is the add-on pane.
		/// </summary>
		public System.Windows.FrameworkElement OwnerPane { get; set; }

		public IAddonInfoModel AddonInfoModel { get; set; }

		public void LoadAddons()
		{
			mAddons.Clear();
			if (AddonInfoModel == null)
			{
				return;
			}
			bool installed = OwnerPane is AddonPane;
			AddonInfoModel.GetAddonCategories(installed, out string[] categories);
			foreach (string category in categories)
			{
				foreach (AddonInfo addon in AddonInfoModel.GetAddonsOfCategory(installed, category))
				{
					if (addon.mCategory == null)
					{
						addon.mCategory = category;
					}
					mAddons.Add(new AddonRepresentation(addon));
				}
			}
		}
	}
}
