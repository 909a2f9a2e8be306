/*
 * Pairs a table name with an enabled flag; ToString returns the name, so controls showing the
 * entry display it.
 */
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI.FieldPicker
{
    public class TableNameEntry
    {
		public string tableName { get; set; }
		public bool isItemEnabled { get; set; }
		public TableNameEntry(string name, bool enabled)
		{
			tableName = name;
			isItemEnabled = enabled;
		}
		public override string ToString()
		{
			return tableName;
		}
	}
}
