using System;
using WindowsUI.SecurityAccess;
using Xunit;

namespace WindowsUI.Tests.SecurityAccess
{
    public class FmidPrincipalTests
    {
        private readonly ISecurityAccessManagedModel model = Fake.Of<ISecurityAccessManagedModel>(
            ("GetFmidDescriptionForGroup", a => "desc of " + a[0]));

        [Fact]
        public void GroupDescriptionComesFromTheModel()
        {
            var group = new FmidGroup("g1", "Sales", false, this.model);
            Assert.Equal("desc of g1", group.GroupDescription);
        }
    }
}
