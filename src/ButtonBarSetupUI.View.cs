/*
 * Extends the field picker's table name entry with a settable flag marking the entry as a
 * separator.
 */
using System.Windows;

using WindowsUI.ButtonBar;

namespace WindowsUI
{
	public class TableNameEntryButtonBar : FieldPicker.TableNameEntry
	{
        public bool isSeparator { get; set; }

        public TableNameEntryButtonBar(string name, bool enabled, bool separator) : base(name, enabled)
        {
            isSeparator = separator;
        }
    }
}
