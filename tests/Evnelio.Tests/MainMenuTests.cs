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
