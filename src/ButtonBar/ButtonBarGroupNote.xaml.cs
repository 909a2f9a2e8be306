using System.Windows.Controls;

namespace WindowsUI.ButtonBar
{
    /// <summary>
    /// The note the button setup shows in place of the style, label and glyph panels when the
    /// object is a grouped button rather than a plain one.
    /// </summary>
    public partial class ButtonBarGroupNote : UserControl
    {
        public ButtonBarGroupNote()
        {
            InitializeComponent();
            NoteText.Text = Strings.GetLocalizedDBString(DBStringIDs.kLayoutObjectTreeGroupedButtonType);
        }
    }
}
