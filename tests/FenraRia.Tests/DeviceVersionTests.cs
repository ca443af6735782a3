/*
 * Checks that DeviceVersion.Parse reads version strings as players report them, that its
 * comparison operators order numbers and build suffixes, and that malformed input yields null.
 */
using Xunit;
using ZennoLix.Device;

namespace FenraRia.Tests
{
    public class DeviceVersionTests
    {
        [Fact]
        public void VersionsAsPlayersReportThemParseAndOrder()
        {
            Assert.True(DeviceVersion.Parse("1.5.6.r6") >= DeviceVersion.Parse("1.5.6.r6"));
            Assert.True(DeviceVersion.Parse("1.5.6.b6") < DeviceVersion.Parse("1.5.6.r6"));
            // Build numbers compare as numbers: r10 ranks above r9, though "r10" sorts before "r9"
            // as text.
            Assert.True(DeviceVersion.Parse("2.2.2.r10") > DeviceVersion.Parse("2.2.2.r9"));
            Assert.True(DeviceVersion.Parse("1.4.6") < DeviceVersion.Parse("1.4.7"));
            Assert.True(DeviceVersion.Parse("4.0.10.0") > DeviceVersion.Parse("3.0.32.0"));
            // Adding f1 after b4 gives a lower version, and the check is made from both sides.
            Assert.True(DeviceVersion.Parse("1.2.3.b4") > DeviceVersion.Parse("1.2.3.b4f1"));
            Assert.True(DeviceVersion.Parse("1.2.3.b4f1") < DeviceVersion.Parse("1.2.3.b4"));
            Assert.Null(DeviceVersion.Parse("not a version"));
            Assert.Null(DeviceVersion.Parse("1.2"));
            Assert.False(DeviceVersion.Parse("1.4.7") == null);
            Assert.Equal("", DeviceVersion.Empty.ToString());
        }
    }
}
