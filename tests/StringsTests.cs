using Xunit;

namespace WindowsUI.Tests
{
    public class StringsTests
    {
        [Fact]
        public void TheDialogsTextAndLogGoThroughTheHostsServices()
        {
            AppServices host = Fake.Of<AppServices>(
                ("GetLocalizedFMString", a => "fm " + a[0]),
                ("GetLocalizedDBString", a => "db " + a[0]));
            FMWindow.appKeyGetter = host;

            Assert.Equal("fm kOKStrID", Strings.GetLocalizedFMString(FMStringIDs.kOKStrID));
            Assert.Equal("db kTimeJHourStrID", Strings.GetLocalizedDBString(DBStringIDs.kTimeJHourStrID));
            Strings.Log("opened");
            Assert.Equal(("Log", "opened"), (Fake.Of(host).Calls[2].Name, Fake.Of(host).Calls[2].Args[0]));
        }
    }
}
