using System.Linq;
using Xunit;

namespace Rrb.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartListsThePluggedDeviceByNameAndSerial()
        {
            using (var bus = new Bus(Bus.First))
            using (var app = new App())
            {
                Assert.Equal(new[] { "Bench-First [sn#100000044-F001]" }, app.Devices);
                Assert.Equal("No device selected", app.Status);
            }
        }
    }
}
