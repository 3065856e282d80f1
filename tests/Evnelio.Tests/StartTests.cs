using System.Collections;
using Xunit;

namespace Evnelio.Tests
{
    public class StartTests
    {
        [Fact]
        public void LogoThenPressStartChoosesTheSaveDeviceAndOpensTheMainMenu()
        {
            GameDriver.Play(typeof(StartTests), nameof(StartScript));
        }

        static IEnumerable StartScript(GameDriver d)
        {
            yield return d.UntilScreen<LogoScreen>(5);
            yield return d.ToMainMenu();
            Assert.NotNull(Global.SaveDevice);
            Assert.True(Global.SaveDevice.IsReady);
        }
    }
}
