using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Windows.Threading;  
using System.ComponentModel;
using System.Windows.Markup;
using Microsoft.Win32;
using Forms = System.Windows.Forms; 
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation; 

namespace WindowsUI
{
	/// <summary>
	/// Pairs a name with an on/off flag; both stay settable after construction.
	/// </summary>
	public class WindowStatePair
	{
		public WindowStatePair(string _name, bool _enabled)
		{
			_Name = _name;
			_Enabled = _enabled;
		}
		public string _Name { get; set; }
		public bool   _Enabled { get; set; }
	}

	/// <summary>
	/// Recently viewed file record
	/// </summary>
	public class FileRepresentation : INotifyPropertyChanged 
	{
        /// <summary>
        /// Bool determining the list behavior in the appList view
        /// </summary>
		public bool selectable { get; set; }
        /// <summary>
        /// If these files come from a team, this will be populated with their ObjectID
        /// </summary>
		public string teamUUID { get; set; }
        /// <summary>
        /// bool determining representation as the "Add an app" tile.
        /// </summary>
		public bool IsAddAppTile { get; set; }
        /// <summary>
        /// the display name of the file
        /// </summary>
		public string displayName { get; set; }
        /// <summary>
        /// the full escaped path of the file
        /// </summary>
		public string fullPath { get; set; }
        /// <summary>
        /// Either the path displayed in Explorer, or in the case of FrameShare documents, the title.
        /// </summary>
		public string displayPath { get; set; }
        /// <summary>
        /// the last known path component of file
        /// </summary>
		public string location { get; set; }
        /// <summary>
        /// Path text used in the tile view, kept apart from displayPath.
        /// </summary>
        public string tileViewDisplayPath { get; set; }
        /// <summary>
        /// URI pointing to an image representing the app.
        /// </summary>
        public System.Uri largeThumbnailUri { get; set; }
        /// <summary>
        /// URI pointing to a small image representing the app.
        /// </summary>
		public System.Uri smallThumbnailUri { get; set; }
	    /// <summary>
	    /// A custom display name that a user can give a network resource. Defaults to hostname.
	    /// </summary>	
	    private string serverName { get; set;}

		public bool WantsContextualMenu { get; set; }

        private bool _favorite;
        /// <summary>
        /// Property determining whether starring is applicable. Calls OnPropertyChanged when changed.
        /// </summary>
		public bool favorite
		{
			get { return _favorite; }
			set 
			{
				// Raising only on a real change keeps two-way bindings from looping and spares
				// listeners redundant updates.
				if (_favorite != value)
				{
					_favorite = value;
					OnPropertyChanged("favorite");
				}
			}
		}

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Same guard as favorite: setting the current value again raises nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

		/// <summary>
		/// Derived from _favorite but raises no change event of its own, so a binding to it will
		/// not refresh when favorite changes unless it is re-read.
		/// </summary>
		public System.Windows.Visibility FavoriteStarVisibility
		{
			get 
			{
				if (_favorite)
				{
					return System.Windows.Visibility.Visible;
				}
				else
				{
					return System.Windows.Visibility.Hidden;
				}
			}
		}

        /// <summary>
        /// Determines whether item contains other items
        /// </summary>
        public bool container { get; set; }

        /// <summary>
        /// in_ContainerType and in_ExpandedStatus refer to the values in AppListWindowState.h
        /// </summary>
        public int containerType { get; set; }
        /// <summary>
        /// Raw int carried to the native window state along with containerType; no range is checked
        /// here.
        /// </summary>
        public int expanded { get; set; }

        /// <summary>
        /// Determines whether the container is actually deletable if this is a container.
        /// </summary>
        public bool childrenCanBeDeleted { get; set; }

        /// <summary>
        /// Determines whether this document is local, or shared, expressed as a string for databinding purposes.
        /// </summary>
        public string category { get; set; }

		/// <summary>
		/// Lets list controls without a template show the display name; a null displayName shows as
		/// empty text.
		/// </summary>
		public override string ToString()
		{
			return displayName;
		}
		
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Copying the handler to a local first would keep a concurrent unsubscribe from leaving a
		/// null to invoke between the check and the call.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
