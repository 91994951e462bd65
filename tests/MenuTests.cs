using Xunit;

namespace Tests
{
    public class MenuTests
    {
        [Fact]
        public void BootStartsAnalyticsAndLoadsTheMenu()
        {
            string output = HostRun.Run("wait 1");
            Assert.Contains("[analytics] session started", output);
            Assert.Equal(30, UnityEngine.Application.targetFrameRate);
            Assert.Contains("[scene] lvl_mainMenu", output);
        }
    }
}
