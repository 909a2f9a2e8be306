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

            Assert.True(folder.ShouldBeVisible);
            Assert.False(sub.ShouldBeVisible);
            Assert.False(layout.ShouldBeVisible);
            Assert.Equal(("\u25B8", "\u25BE", ""), (folder.ExpanderGlyph, sub.ExpanderGlyph, layout.ExpanderGlyph));
            Assert.Contains("ExpanderGlyph", raised);
        }

        [Fact]
        public void ExpandingAFolderKeepsRowsUnderACollapsedSubfolderHidden()
        {
            LayoutItem folder = Row(null, (int)NodeType.kNodeTypeFolder, expanded: false);
            LayoutItem sub = Row(folder, (int)NodeType.kNodeTypeFolder, expanded: false);
            LayoutItem layout = Row(sub, (int)NodeType.kNodeTypeLayout);

            folder.Expanded = true;

            Assert.True(sub.ShouldBeVisible);
            Assert.False(layout.ShouldBeVisible);
        }

        [Fact]
        public void TheCheckboxZoneEndsWhereTheIndentationStarts()
        {
            LayoutItem folder = Row(null, (int)NodeType.kNodeTypeFolder);
            LayoutItem layout = Row(folder, (int)NodeType.kNodeTypeLayout);

            Assert.True(layout.IsOverCheckbox(10));
            Assert.False(layout.IsOverCheckbox(folder.TextMarginLeft));
            Assert.Equal(16, layout.TextMarginLeft - folder.TextMarginLeft);
        }

        [Fact]
        public void ARowShowsItsScriptTriggerCountOnlyWhenItHasTriggers()
        {
            Assert.Equal("(2)", new LayoutItem(null, null, true, (int)NodeType.kNodeTypeLayout, 2, "x", "", "", 0, false, false, true).ScriptTriggerText);
            Assert.Equal("", Row(null, (int)NodeType.kNodeTypeLayout).ScriptTriggerText);
        }
    }
}
