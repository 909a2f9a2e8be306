using System.Windows;
using System.Windows.Controls;

namespace WindowsUI
{
    /// <summary>
    ///     Base class for the data of the rows in FMListView.
    /// </summary>
    public class FMListViewRowInfo
    {
        public virtual string   Indent      { get { return ""; } }
        public virtual bool     IsEnabled   { get { return true; } }

        /// <summary>
        ///     This returns the Selected property if already selected, or false otherwise.  This cannot be set.
        /// </summary>
        public virtual bool     IsSelected  { get { return false; } set { } }
    }
}
