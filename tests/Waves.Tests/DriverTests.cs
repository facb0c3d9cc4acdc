using RgbDriverKit;
using Xunit;

namespace Waves.Tests
{
    public class DriverTests
    {
        [Fact]
        public void DeviceTypeExists()
        {
            Assert.True(typeof(Device).IsAbstract);
        }
    }
}
