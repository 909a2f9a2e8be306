/*
 * Represents one field as a bindable row: its display name gets a "::" prefix unless the model
 * reports the current layout table, and its type icon comes from a static dictionary shared by all
 * rows and built from the model on first use.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;

namespace WindowsUI.FieldPicker
{
	public class FieldRow : INotifyPropertyChanged
	{
		private	IFieldPickerManagedModel	managedModel;
		private bool isSelected;
		private static Dictionary<string, BitmapImage> FieldTypeImageDictionary = null;

		public string fieldName { get; set; }

		public string DisplayName
		{
			get
			{
				if (managedModel.IsCurrentLayoutTable())
					return fieldName;
				else
					return "::" + fieldName;
			}
		}
		public string fieldType { get; set; }
		public ImageSource TypeImageSource
		{
			get
			{
				// Built from whichever row's model asks first; later rows reuse it, and a
				// fieldType missing from the model's keys throws KeyNotFoundException.
				if (FieldTypeImageDictionary == null)
					InitializeTypeImages(managedModel);
				return FieldTypeImageDictionary[fieldType];
			}
		}

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				// Unlike ControlStyle, this raises the event even when the value is unchanged.
				isSelected = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
			}
		}

		public FieldRow(IFieldPickerManagedModel model, string name, string type)
		{
			managedModel = model;
			fieldName = name;
			fieldType = type;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		static void InitializeTypeImages(IFieldPickerManagedModel managedModel)
		{
			managedModel.GetListOfFieldTypeImageNames(out string[] keyArray, out string[] imageNameArray);
			FieldTypeImageDictionary = new Dictionary<string, BitmapImage>();
			for (int i = 0; i < keyArray.Length; i++)
			{
				BitmapImage img = new BitmapImage(new Uri("/WindowsUI;component/FieldPicker/Images/" + imageNameArray[i] + "_20x20.png", UriKind.Relative));
				FieldTypeImageDictionary[keyArray[i]] = img;
			}
		}

	}
}
