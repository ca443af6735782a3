/*
 * Checks that DeviceTypeUtility.ApiOfType maps each model, whether parsed from a name or given as
 * an enum value, to its API family, and that a name Parse cannot match yields DeviceApi.Unknown.
 */
using Xunit;
using ZennoLix.Panda;

namespace FenraRia.Tests
{
    public class DeviceTypeTests
    {
        [Fact]
        public void EachModelSpeaksTheApiOfItsFamily()
        {
            Assert.Equal(DeviceApi.LanModeApi, DeviceTypeUtility.ApiOfType(DeviceTypeUtility.Parse("nmp")));
            Assert.Equal(DeviceApi.Adapi10, DeviceTypeUtility.ApiOfType(DeviceType.XDS245));
            Assert.Equal(DeviceApi.Adapi20, DeviceTypeUtility.ApiOfType(DeviceType.XMP2200));
            Assert.Equal(DeviceApi.Unknown, DeviceTypeUtility.ApiOfType(DeviceTypeUtility.Parse("no such model")));
        }
    }
}
