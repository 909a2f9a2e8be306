using System.Collections.Generic;
using Xunit;

namespace WindowsUI.Tests.LaunchCenter
{
    /// <summary>
    /// A host row of the server picker, renamed in place by the picker's edit callback.
    /// </summary>
    public class HostRepresentationTests
    {
        [Fact]
        public void RenamingAShownRowTellsItsBindingsTheShownNameAndAddressChanged()
        {
            var host = new HostRepresentation { HostName = "Old", HostAddress = "old.example" };
            var changes = new List<string>();
            host.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            host.HostName = "Sales";
            host.HostAddress = "sales.example";

            Assert.Equal("Sales", host.DisplayName);
            Assert.Contains("DisplayName", changes);
            Assert.Contains("HostAddress", changes);
        }
    }
}
