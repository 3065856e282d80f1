using System.Collections;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Evnelio.Tests
{
    public class MainMenuTests
    {
        [Fact]
        public void QuitAsksForConfirmationThenExits()
        {
            GameDriver.Play(typeof(MainMenuTests), nameof(QuitScript));
        }

        [Fact]
        public void CancelReturnsToPressStart()
        {
            GameDriver.Play(typeof(MainMenuTests), nameof(CancelScript));
        }

        static IEnumerable CancelScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<PressStartScreen>();
            Assert.Null(d.Screen<MainMenuScreen>());
            // Start claims the pad again and the main menu comes back.
            yield return d.ToMainMenu();
        }

        static IEnumerable QuitScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            // Up wraps from Play to Quit.
            yield return d.Press(Keys.Up);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<MessageBoxScreen>();
            yield return d.Frames(30);
            d.ExpectExit();
            yield return d.Press(Keys.Enter);
            yield return d.UntilExit();
        }
    }
}
