/*
 * Holds one selectable style option with a title and a base image name, raising change
 * notifications so a bound view can swap between its "On" and "Off" images.
 */
using System.ComponentModel;

namespace WindowsUI.FieldPicker
{
    public class ControlStyle : INotifyPropertyChanged
    {
		bool isSelected;

        public ControlStyle(int style, string title, string baseImageName)
		{
			Style = style;
			Title = title;
			BaseImageName = baseImageName;
		}

		public int Style { get; private set; }
		public string Title { get; private set; }
		public string BaseImageName { get; private set;}
		public string ImageSource
		{
			get
			{
				string suffix = "Off";
				if (IsSelected)
					suffix = "On";
				return "/WindowsUI;component/FieldPicker/Images/" + BaseImageName + "_" + suffix + "_22x16.png";
			}
		}

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}

			set
			{
				// Notifies only on a real change; ImageSource is derived from IsSelected, so it is
				// announced too, or bound images would stay stale.
				if (isSelected != value)
				{
					isSelected = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImageSource"));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
