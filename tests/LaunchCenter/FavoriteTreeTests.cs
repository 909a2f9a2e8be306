/*
 * Checks the favourites tree view model against a fake model whose GetFavorite answers rows from a
 * per-host table by index and returns false past the end. The constructor seeds a root list of two
 * named hosts with an unnamed entry between them, and gives host 1 two files. Tests edit that
 * table before building a tree, or before calling LoadChildren, to stand for the host's current
 * state. Assertions cover nesting, state flags, how expansion spreads, reloads in place and
 * tooltips.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace WindowsUI.Tests.LaunchCenter
{
    /// <summary>
    /// The favourites tree of the manage-favourites window, loaded from the host's model: hosts
    /// (ItemKey 0) hold files (ItemKey above 0), each row answered by GetFavorite(index, ...).
    /// </summary>
    public class FavoriteTreeTests
    {
        /// <summary>
        /// Cast to int so the flags can be OR-ed straight into the row tuples below.
        /// </summary>
        private const int Expanded = (int)FAVORITE_FLAGS.FAVORITE_EXPANDED;
        private const int Selected = (int)FAVORITE_FLAGS.FAVORITE_SELECTED;

        // Rows under each host key; key 0 is the root's list of hosts.
        private readonly Dictionary<long, List<(string Name, long Host, long Item, int Flags)>> rows =
            new Dictionary<long, List<(string, long, long, int)>>();

        private readonly IManageFavoritesManagedModel model;

        public FavoriteTreeTests()
        {
            this.model = Fake.Of<IManageFavoritesManagedModel>(
                ("GetFavorite", (System.Func<object[], object>)(a =>
                {
                    // Argument 2 picks the list on entry and is then overwritten with the row's
                    // host key. An unknown key reads as an empty list, so index 0 already reports
                    // no row.
                    var list = this.rows.TryGetValue((long)a[2], out var l) ? l : new List<(string Name, long Host, long Item, int Flags)>();
                    int index = (int)a[0];
                    // Returning false marks the end of a list; under key 0, with three rows, index
                    // 3 returns false.
                    if (index >= list.Count)
                    {
                        return false;
                    }
                    (a[1], a[2], a[3], a[4]) = (list[index].Name, list[index].Host, list[index].Item, list[index].Flags);
                    return true;
                })),
                ("GetToolTip", a => { a[2] = (long)a[1] == 5 ? "on host A" : ""; return null; }));
            // Host B has key 2, which has no list here, so it loads no children.
            this.rows[0] = new List<(string, long, long, int)> { ("Host A", 1, 0, 0), ("", 0, 0, 0), ("Host B", 2, 0, 0) };
            this.rows[1] = new List<(string, long, long, int)> { ("Invoices", 1, 5, 0), ("Contacts", 1, 6, 0) };
        }

        private static string[] Names(IEnumerable<FavoriteViewModel> nodes) => nodes.Select(n => n.Name).ToArray();

        [Fact]
        public void TheRootListsTheNamedHostsAndEachHostItsFiles()
        {
            var tree = new FavoriteTreeViewModel(this.model);

            // Three root rows give two hosts, because the unnamed middle row is left out.
            Assert.Equal(new[] { "Host A", "Host B" }, Names(tree.FavoriteCollection));
            FavoriteViewModel hostA = tree.FavoriteCollection[0];
            Assert.Equal(new[] { "Invoices", "Contacts" }, Names(hostA.Children));
            // Each file keeps the keys GetFavorite wrote back: host 1 and item 5 for Invoices.
            Assert.Equal((1L, 5L), (hostA.Children[0].Favorite.HostKey, hostA.Children[0].Favorite.ItemKey));
            Assert.Same(hostA, hostA.Children[0].Parent);
            Assert.Empty(hostA.Children[0].Children);
            Assert.Empty(tree.FavoriteCollection[1].Children);
        }

        [Fact]
        public void StateFlagsExpandAndSelectNewRows()
        {
            // Flags are read when rows load, so they must be in the table before the tree is
            // built.
            this.rows[1][0] = ("Invoices", 1, 5, Expanded | Selected);
            this.rows[1][1] = ("Contacts", 1, 6, Selected);

            var hostA = new FavoriteTreeViewModel(this.model).FavoriteCollection[0];

            Assert.True(hostA.Children[0].IsExpanded && hostA.Children[0].IsSelected);
            Assert.True(hostA.Children[1].IsSelected);
            Assert.False(hostA.Children[1].IsExpanded);
        }

        [Fact]
        public void ExpandingARowExpandsItsHostAndTheRootAndCollapsingItLeavesThemExpanded()
        {
            var tree = new FavoriteTreeViewModel(this.model);
            var hostA = tree.FavoriteCollection[0];

            // Expanding a file is expected to expand its host and the root, but not the sibling
            // host B.
            hostA.Children[1].IsExpanded = true;

            Assert.True(hostA.IsExpanded && tree.FavoriteRoot.IsExpanded);
            Assert.False(tree.FavoriteCollection[1].IsExpanded);

            // Collapsing does not spread upward; the host stays expanded.
            hostA.Children[1].IsExpanded = false;
            Assert.True(hostA.IsExpanded);
        }

        [Fact]
        public void ReloadingRewritesAChangedRowInPlaceWithItsFlagsAndDropsRowsNoLongerListed()
        {
            var hostA = new FavoriteTreeViewModel(this.model).FavoriteCollection[0];
            FavoriteViewModel first = hostA.Children[0];
            var changes = new List<string>();
            hostA.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            // The single new row keeps Invoices' keys (1, 5) under a new name. The test expects
            // the existing row object to be updated rather than replaced, Contacts (item 6) to be
            // dropped, and only one Children notification on the host.
            this.rows[1] = new List<(string, long, long, int)> { ("Invoices 2024", 1, 5, Selected) };

            hostA.LoadChildren();

            Assert.Same(first, Assert.Single(hostA.Children));
            Assert.Equal("Invoices 2024", first.Name);
            Assert.True(first.IsSelected);
            Assert.Equal(new[] { "Children" }, changes);
        }

        [Fact]
        public void ReloadingAnUnchangedListKeepsRowStateAndRaisesNothing()
        {
            var tree = new FavoriteTreeViewModel(this.model);
            var hostA = tree.FavoriteCollection[0];
            // A selection made in the view must survive a reload that brings back the same rows.
            hostA.Children[0].IsSelected = true;
            var changes = new List<string>();
            hostA.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            tree.FavoriteRoot.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            hostA.LoadChildren();
            // The root's list has an unnamed entry between its hosts.
            tree.FavoriteRoot.LoadChildren();

            Assert.True(hostA.Children[0].IsSelected);
            Assert.Equal(new[] { "Host A", "Host B" }, Names(tree.FavoriteCollection));
            // Neither the host nor the root raises anything when the reloaded rows match what is
            // already loaded.
            Assert.Empty(changes);
        }

        [Fact]
        public void AnEmptyToolTipFromTheModelShowsNone()
        {
            var hostA = new FavoriteTreeViewModel(this.model).FavoriteCollection[0];

            // GetToolTip returns its text through argument 2 and gives text only for item key 5.
            // Contacts (key 6) gets an empty string, which the row turns into null.
            Assert.Equal("on host A", hostA.Children[0].ToolTip);
            Assert.Null(hostA.Children[1].ToolTip);
        }
    }
}
