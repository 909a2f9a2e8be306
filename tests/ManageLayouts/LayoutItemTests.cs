/*
 * Builds a folder, subfolder and layout chain with the Row helper. It then checks that collapsing
 * the top folder hides both rows below it and changes the expander glyphs.
 */
using WindowsUI.ManageLayouts;
using Xunit;

namespace WindowsUI.Tests.ManageLayouts
{
    /// <summary>
    /// The Manage Layouts list filters its rows on ShouldBeVisible, which follows the folders'
    /// Expanded state.
    /// </summary>
    public class LayoutItemTests
    {
        private static LayoutItem Row(LayoutItem parent, int type, bool expanded = true)
        {
            // A new row starts visible only when it has no parent, or when its parent is both
            // expanded and itself visible.
            bool visible = parent == null || (parent.Expanded && parent.ShouldBeVisible);
            LayoutItem item = new LayoutItem(null, parent, true, type, 0, "x", "", "", parent == null ? 0 : parent.IndentationLevel + 1, false, expanded, visible);
            parent?.Children.Add(item);
            return item;
        }

        [Fact]
        public void CollapsingAFolderHidesEveryRowBelowIt()
        {
            LayoutItem folder = Row(null, (int)NodeType.kNodeTypeFolder);
            LayoutItem sub = Row(folder, (int)NodeType.kNodeTypeFolder);
            LayoutItem layout = Row(sub, (int)NodeType.kNodeTypeLayout);

            var raised = new System.Collections.Generic.List<string>();
            folder.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            folder.Expanded = false;

            // The collapsed folder itself stays visible; only the rows beneath it are hidden.
            Assert.True(folder.ShouldBeVisible);
            Assert.False(sub.ShouldBeVisible);
            Assert.False(layout.ShouldBeVisible);
            // The collapsed folder and the still-expanded subfolder show different glyphs, and a
            // layout row shows none.
            Assert.Equal(("\u25B8", "\u25BE", ""), (folder.ExpanderGlyph, sub.ExpanderGlyph, layout.ExpanderGlyph));
            Assert.Contains("ExpanderGlyph", raised);
        }
    }
}
