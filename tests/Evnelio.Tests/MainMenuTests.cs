/*
 * Drives the running game through scripts and also tests screens built without one. Each script is
 * a static method returning IEnumerable that GameDriver.Play finds by name on the test type and
 * runs, and every yielded step (a key press, a frame count, a wait for a screen or for the exit)
 * must finish before the script resumes. The screen and message-box tests make a ScreenManager
 * with a null game and suppress its finalizer. They set the keyboard through MonoGame's non-public
 * Keyboard.SetKeys, so InputState reads keys that no device pressed.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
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

        /// <summary>
        /// Escape on the main menu must remove that menu, not just cover it, so the script checks
        /// that no MainMenuScreen is left under PressStartScreen.
        /// </summary>
        static IEnumerable CancelScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<PressStartScreen>();
            Assert.Null(d.Screen<MainMenuScreen>());
            // Start claims the pad again and the main menu comes back.
            yield return d.ToMainMenu();
        }

        /// <summary>
        /// ExpectExit is set before the confirming Enter so that the driver treats the exit that
        /// follows as the test's result rather than a failure. The 30 frames let the message box
        /// reach its input wait before Enter is pressed.
        /// </summary>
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

        [Fact]
        public void AMenuWithAnEmptyCellDrawsTheRest()
        {
            GameDriver.Play(typeof(MainMenuTests), nameof(EmptyCellScript));
        }

        static IEnumerable EmptyCellScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            // One more row, left empty, after Quit.
            FieldInfo entries = typeof(MenuScreen).GetField("m_menuEntries", BindingFlags.Instance | BindingFlags.NonPublic);
            MenuEntry[,] column = (MenuEntry[,])entries.GetValue(d.Top());
            MenuEntry[,] grid = new MenuEntry[1, column.GetLength(1) + 1];
            for (int y = 0; y < column.GetLength(1); y++)
                grid[0, y] = column[0, y];
            entries.SetValue(d.Top(), grid);
            yield return d.Frames(10);
            // Up wraps from Play to the empty row, which selects nothing.
            yield return d.Press(Keys.Up);
            yield return d.Press(Keys.Enter);
            yield return d.Frames(10);
            // Enter on the null cell must neither throw nor open a screen, so the main menu stays
            // on top.
            Assert.IsType<MainMenuScreen>(d.Top());
        }

        [Fact]
        public void TheMapOpensInALevelWithNoQuestTracked()
        {
            GameDriver.Play(typeof(MainMenuTests), nameof(UntrackedMapScript));
        }

        static IEnumerable UntrackedMapScript(GameDriver d)
        {
            yield return LevelTests.ToNecropolis(d);
            // As after claiming the tracked quest.
            Global.QuestManager.TrackedQuestID = -Vector2.One;
            yield return d.Press(Keys.Tab);
            yield return d.UntilScreen<MapScreen>();
            yield return d.Press(Keys.Tab);
            yield return d.UntilScreen<GameplayScreen>();
        }

        #region Rules: screens and message boxes
        /// <summary>A screen with no fade-off time that notes its last-minute cleanup.</summary>
        class InstantScreen : GameScreen
        {
            /// <summary>
            /// Set only by RemovingScreen, so it shows whether the exit path ran the cleanup.
            /// </summary>
            public bool Removing;

            protected override void RemovingScreen()
            {
                Removing = true;
            }
        }

        [Fact]
        public void AScreenWithNoFadeOffCleansUpWhenItExits()
        {
            InstantScreen screen = new InstantScreen();
            ScreenManager manager = new ScreenManager(null);
            // Never loaded, so nothing to unload.
            GC.SuppressFinalize(manager);
            manager.AddScreen(screen, null);
            // With no transition-off time, ExitScreen removes the screen within the call, so both
            // the cleanup flag and the empty screen list can be checked right away.
            screen.ExitScreen();
            Assert.True(screen.Removing);
            Assert.Empty(manager.GetScreens());
        }

        /// <summary>A message box with the items its Update and HandleInput read, and no textures.</summary>
        class PlainMessageBox : MessageBoxScreen
        {
            public PlainMessageBox() : base("")
            {
                // One menu item and both button glows are filled in because Update and HandleInput
                // read them, and the box is never given textures.
                m_menuItems.Add(new MenuItem("", null, 0, 0, 1, Color.Black));
                m_buttonAGlow = new MenuItem("", null, 0, 0, 1, Color.White);
                m_buttonBGlow = new MenuItem("", null, 0, 0, 1, Color.White);
            }
        }

        [Fact]
        public void AMessageBoxTakesInputOnceItsFramesAddUpToTheWait()
        {
            PlainMessageBox box = new PlainMessageBox();
            box.ScreenManager = new ScreenManager(null);
            GC.SuppressFinalize(box.ScreenManager);
            bool accepted = false;
            box.Accepted += (sender, e) => accepted = true;

            // Two fixed steps of 0.2 s make exactly the 0.4 s wait.
            GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.2));
            box.Update(step, false, false);
            box.Update(step, false, false);
            box.Update(step, false, false);
            // The first input.Update reads a keyboard with no keys down, so the second, with Enter
            // down, sees Enter as a new press. HandleInput accepts it only because the updates
            // above have added up to the wait.
            InputState input = new InputState();
            box.ScreenManager.input = input;
            SetKeys();
            input.Update();
            SetKeys(Keys.Enter);
            input.Update();
            box.HandleInput(input);
            Assert.True(accepted);
        }

        /// <summary>Sets the keyboard the way MonoGame's SDL platform sets it from key events.</summary>
        static void SetKeys(params Keys[] down)
        {
            // SetKeys takes a List<Keys> and sets exactly those keys as down, so a call with no
            // keys releases every key.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { down.ToList() });
        }
        #endregion
    }
}
