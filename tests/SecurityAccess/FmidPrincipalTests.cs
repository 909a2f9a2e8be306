/*
 * Checks how security principals compare and how a selector category loads its members lazily,
 * using recording fakes of the model.
 */
using System.Collections.Generic;
using WindowsUI.SecurityAccess;
using Xunit;

namespace WindowsUI.Tests.SecurityAccess
{
    public class FmidPrincipalTests
    {
        private readonly ISecurityAccessManagedModel model = Fake.Of<ISecurityAccessManagedModel>();

        [Fact]
        public void PrincipalsAreEqualByIdentifierAlone()
        {
            var user = new FmidSecurityPrincipal("id", "Ann", false, this.model);
            var group = new FmidGroup("id", "Sales", true, this.model);
            // A user and a group with the same identifier are equal and hash alike, whatever their
            // names or group flags.
            Assert.True(user.Equals(group));
            Assert.Equal(user.GetHashCode(), group.GetHashCode());
            Assert.False(user.Equals(new FmidSecurityPrincipal("other", "Ann", false, this.model)));
            // A bare string holding the identifier is not equal to a principal.
            Assert.False(user.Equals("id"));
        }

        [Fact]
        public void CategoryAsksTheModelForGroupsOrUsersOnceUntilTheFilterChanges()
        {
            var model = Fake.Of<ISecurityAccessManagedModel>();
            var fake = Fake.Of(model);
            // The group answer copies its first argument into the group's flag, and the users
            // answer always comes back empty.
            fake.Answer("GetFmidGroupsAndGuids", a => new[] { new FmidGroup("g", "G", (bool)a[0], model) });
            fake.Answer("GetFmidUsersAndGuids", a => new FmidSecurityPrincipal[0]);

            var groups = new FmidSelectorCategory(true, true, "Groups", model);
            Assert.True(groups.HasMembers);
            Assert.Single(groups.Members);
            // Reading HasMembers and then Members causes a single model query.
            Assert.Equal(1, fake.CountOf("GetFmidGroupsAndGuids"));
            // The first query passes true and an empty filter.
            Assert.Equal(new object[] { true, "" }, fake.Calls[0].Args);

            var raised = new List<string>();
            groups.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            groups.SearchFilterQuery = "sa";
            groups.SearchFilterQuery = "sa";
            // Only the first assignment raises these four names in this order; the repeat with the
            // same text raises nothing and makes no new query.
            Assert.Equal(new[] { "SearchFilterQuery", "IsExpanded", "Members", "HasMembers" }, raised);
            Assert.Single(groups.Members);
            Assert.Equal(2, fake.CountOf("GetFmidGroupsAndGuids"));
            // The second query carries the new filter text as argument 1.
            Assert.Equal("sa", fake.Calls[1].Args[1]);

            var users = new FmidSelectorCategory(false, false, "Users", model);
            // An empty user result leaves HasMembers false after one query.
            Assert.False(users.HasMembers);
            Assert.Equal(1, fake.CountOf("GetFmidUsersAndGuids"));
        }
    }
}
