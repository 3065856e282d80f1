using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Evnelio.Quests;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Evnelio.Tests
{
    public class OptionsTests
    {
        #region Script helpers
        /// <summary>From the main menu (Play selected) to the options menu.</summary>
        static IEnumerable ToOptions(GameDriver d)
        {
            // From Play, two Downs reach the third entry, which is Options.
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<OptionScreen>();
        }

        /// <summary>Holds a key until the condition holds, however many updates a frame the game makes.</summary>
        static IEnumerable Hold(GameDriver d, Keys key, System.Func<bool> until, string what)
        {
            // The held key and the release are each awaited until Keyboard.GetState shows them.
            // The condition is polled rather than counted in frames, so the test does not depend
            // on how far a slider moves on each update.
            d.Hold(key);
            yield return d.Until(() => Keyboard.GetState().IsKeyDown(key), key + " down");
            yield return d.Until(until, what);
            d.Release(key);
            yield return d.Until(() => Keyboard.GetState().IsKeyUp(key), key + " up");
            // A few idle frames after the release, so the next press in the script starts from a
            // released key.
            yield return d.Frames(3);
        }

        /// <summary>A protected or private field of a game object.</summary>
        static T Field<T>(object owner, string name)
        {
            // Type.GetField with NonPublic does not return private fields declared on a base
            // class, so the loop walks from the runtime type up through each base type until one
            // declares the name. A field of another type throws InvalidCastException when it is
            // cast to T.
            for (System.Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return (T)f.GetValue(owner);
            }
            throw new System.MissingFieldException(owner.GetType().Name, name);
        }

        static string[] OptionsFile(string saveDir)
        {
            // The options file sits in the save container's folder under the save directory.
            return File.ReadAllLines(Path.Combine(saveDir, Global.containerName, Global.fileName_options));
        }
        #endregion

        #region Job 11: options
        [Fact]
        public void OptionsChangedInOneGameAreReadBackInTheNext()
        {
            string saveDir = GameDriver.Play(typeof(OptionsTests), nameof(ChangeOptionsScript));
            GameDriver.Play(typeof(OptionsTests), nameof(ReadOptionsBackScript), saveDir);
        }

        static IEnumerable ChangeOptionsScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            yield return ToOptions(d);
            // The slider is held until it falls below the threshold. The InRange checks below then
            // make sure it did not run all the way to zero.
            yield return Hold(d, Keys.Left, () => Global.MusicVolume < 0.25f, "the music slider to move");
            yield return d.Press(Keys.Down);
            yield return Hold(d, Keys.Left, () => Global.SoundVolume < 0.9f, "the sound slider to move");
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);               // language: French
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);               // song pop-up: off
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);               // avatar mode: on
            Assert.InRange(Global.MusicVolume, 0.01f, 0.25f);
            Assert.InRange(Global.SoundVolume, 0.01f, 0.9f);
            // Escape saves the options, and the main menu is rebuilt in the new language.
            yield return d.Press(Keys.Escape);              // saves, and the main menu comes back in French
            yield return d.UntilScreen<MainMenuScreen>();
        }

        static IEnumerable ReadOptionsBackScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            // The second run reads the same save directory through EasyStorage, so the file
            // written by the first run can be compared with what was loaded.
            string[] saved = OptionsFile(EasyStorage.SaveDevice.Folder);
            Assert.Equal((int)ScreenManager.AvailableLanguages.FRENCH, LanguageXML.LanguageID);
            // Parsing with the invariant culture and comparing exactly shows that the loaded
            // volume is the written value, not a rounded one.
            Assert.Equal(float.Parse(saved[1], CultureInfo.InvariantCulture), Global.MusicVolume);
            Assert.InRange(Global.MusicVolume, 0.01f, 0.25f);
            // The loaded music volume must also reach the media player, not just Global.
            Assert.Equal(Global.MusicVolume, MediaPlayer.Volume, 3);
            Assert.Equal(float.Parse(saved[2], CultureInfo.InvariantCulture), Global.SoundVolume);
            Assert.InRange(Global.SoundVolume, 0.01f, 0.9f);
            Assert.False(Global.MusicPopupOn);
            Assert.True(Global.AvatarMode);
        }
        #endregion

        #region Job 12: controls
        [Fact]
        public void AReboundKeyMovesTheMenuAndIsSaved()
        {
            string saveDir = GameDriver.Play(typeof(OptionsTests), nameof(RebindScript));
            // The key is stored as its integer code, so Keys.J is compared as the text of its
            // number.
            Assert.Equal(((int)Keys.J).ToString(), OptionsFile(saveDir)[6 + (int)InputState.Controls.MENU_DOWN]);
        }

        static IEnumerable RebindScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            yield return ToOptions(d);
            // Up from Music, the first entry, wraps to Controls, the last.
            yield return d.Press(Keys.Up);                  // wraps to Controls
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<ControlsScreen>();
            for (int i = 0; i < 3; i++)
                yield return d.Press(Keys.Down);            // the keyboard key of Menu down
            // Enter makes the row wait for a key, and the next press, J, becomes Menu down.
            yield return d.Press(Keys.Enter);
            yield return d.Press(Keys.J);
            Assert.Equal(Keys.J, d.Screens.input.KeyControls[(int)InputState.Controls.MENU_DOWN]);
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<OptionScreen>();
            // Down no longer moves the menu. Two presses of J then step from Controls through
            // Music to Sound, and Left lowering the sound volume shows that the cursor reached
            // Sound.
            yield return d.Press(Keys.Down);                // no longer moves
            yield return d.Press(Keys.J);                   // Controls wraps to Music
            yield return d.Press(Keys.J);                   // Sound
            yield return d.Press(Keys.Left);
            Assert.True(Global.SoundVolume < 1f);
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<MainMenuScreen>();
        }
        #endregion

        #region Job 14: armory
        [Fact]
        public void TrialBuyStaysInTrialAndThePaidArmoryShowsAFinishedSword()
        {
            GameDriver.Play(typeof(OptionsTests), nameof(ArmoryScript));
        }

        static IEnumerable ArmoryScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);               // Buy: the marketplace buys nothing
            yield return d.Frames(30);
            Assert.True(Guide.IsTrialMode);
            Assert.IsType<MainMenuScreen>(d.Top());
            // In trial mode the second row of the menu still shows the language table's entry 11.
            Assert.Equal(LanguageXML.Strings[11], Field<MenuEntry[,]>(d.Top(), "m_menuEntries")[0, 1].Text);

            Guide.IsTrialMode = false;
            // Ten finished games, every power at its last level, closed by the game's own code.
            QuestManager quests = Global.QuestManager;
            // Every quest level is set to 5 and the save is closed ten times under one sword name,
            // so the armory has ten finished games to list.
            quests.GameProg = QuestManager.GameProgress.END_GAME;
            for (int i = 0; i < 9; i++)
                quests.SetQuestLevel(i, 5);
            for (int n = 0; n < 10; n++)
                quests.CloseSave("Dawnbreaker");
            yield return d.Press(Keys.Enter);               // Armory
            yield return d.Until(() => d.Screen<ArmoryScreen>() != null && d.Screen<ArmoryScreen>().Loaded, "the armory");
            ArmoryScreen armory = d.Screen<ArmoryScreen>();
            // The tenth row shows the name given to CloseSave, and dot [2, 2] shows the level set
            // above.
            Assert.Equal("Dawnbreaker", Field<MenuEntry[,]>(armory, "m_menuEntries")[0, 9].Text);
            Assert.Equal(5, Field<MenuDot[,]>(armory, "m_dots")[2, 2].DotAmount);

            // Enter on the armory entry loads the arena with the armory flag set on the quest
            // manager.
            yield return d.Press(Keys.Enter);               // replay the arena with it
            yield return d.Until(() => d.Screen<GameplayScreen>() != null, "the arena to load");
            Assert.Equal(GameplayScreen.GameLevel.ARENA, d.Screen<GameplayScreen>().gameLevel);
            Assert.True(Global.QuestManager.ArmoryArena);
        }
        #endregion

        #region Job 15: music
        [Fact]
        public void TheMenuSongPlaysWithItsTitleAndAuthorPoppedUp()
        {
            GameDriver.Play(typeof(OptionsTests), nameof(MusicScript));
        }

        static IEnumerable MusicScript(GameDriver d)
        {
            yield return d.UntilScreen<PressStartScreen>();
            MenuItem popup = Field<MenuItem>(d.Screens, "m_musicPopup");
            // The pop-up fades in, so its alpha is polled until it is fully shown before its text
            // is checked.
            yield return d.Until(() => Field<float>(d.Screens, "m_musicPopupAlpha") >= 1, "the song pop-up");
            // The pop-up holds the song's title, a newline, then "by" and its author.
            Assert.Equal("Frame of Minds\nby Orin Hale", popup.Text);
            // ContentManager returns the cached instance when an asset is loaded again, so
            // Assert.Same can compare it with the active song.
            Song menuSong = d.Screens.Game.Content.Load<Song>("Audio/Music/mus_evnelio");
            Assert.Same(menuSong, MediaPlayer.Queue.ActiveSong);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            yield return d.ToMainMenu();
            // Moving on to the main menu leaves the same song playing rather than starting it
            // again.
            Assert.Same(menuSong, MediaPlayer.Queue.ActiveSong);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
        }
        #endregion

        #region Rules: InputState
        /// <summary>
        /// One frame of InputState with the given keys down: the keyboard is set the way MonoGame's
        /// SDL platform sets it from key events, then the game's own Update reads it.
        /// </summary>
        static void Frame(InputState input, params Keys[] down)
        {
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { down.ToList() });
            // Each call is one frame: the keys passed are exactly the keys that are down.
            input.Update();
        }

        [Fact]
        public void ANewPressIsSeenOnlyOnTheFrameTheKeyGoesDown()
        {
            InputState input = new InputState();
            // An empty frame first, so that Down on the next frame counts as newly pressed.
            Frame(input);
            Frame(input, Keys.Down);
            Assert.True(input.IsMenuDown(null));
            Assert.Equal(Keys.Down, input.IsAnyNewKeyPress(null));
            // Down is bound to both Menu down and Block by default. Menu down fires only on the
            // frame the key goes down, while Block holds for as long as it stays down.
            Assert.True(input.IsHoldBlock(null));           // Down is also Block, held
            Frame(input, Keys.Down);
            Assert.False(input.IsMenuDown(null));
            // With no new press, IsAnyNewKeyPress returns ANY_DEFAULT_KEY, not a key.
            Assert.Equal(input.ANY_DEFAULT_KEY, input.IsAnyNewKeyPress(null));
            Assert.True(input.IsHoldBlock(null));
            Frame(input);
            Assert.False(input.IsMenuDown(null));
            // Block counts as released only on the first frame after Down goes up.
            Assert.True(input.IsBlockReleased(null));
            Frame(input);
            Assert.False(input.IsBlockReleased(null));
            Frame(input, Keys.Down);
            Assert.True(input.IsMenuDown(null));
        }

        [Fact]
        public void AReboundControlAnswersToTheNewKeyAndNotTheOld()
        {
            InputState input = new InputState();
            // After rebinding Jump to K, Space, its default key, no longer jumps.
            input.KeyControls[(int)InputState.Controls.JUMP] = Keys.K;
            Frame(input);
            Frame(input, Keys.Space);
            Assert.False(input.IsJump(null));
            Frame(input, Keys.K);
            Assert.True(input.IsJump(null));
            Assert.True(input.IsJumpHold(null));

            // Rebinding one of two controls that share a key leaves the other on it.
            input.KeyControls[(int)InputState.Controls.MENU_DOWN] = Keys.J;
            Frame(input, Keys.Down);
            Assert.False(input.IsMenuDown(null));
            Assert.True(input.IsHoldBlock(null));

            // DefaultControls puts every control back to KeyDefaults. The empty frame lets Space
            // count as a new press.
            input.DefaultControls();
            Frame(input);
            Frame(input, Keys.Space);
            Assert.True(input.IsJump(null));
            Assert.Equal(input.KeyDefaults, input.KeyControls);
        }
        #endregion

        #region Rules: the options file
        /// <summary>A culture that writes 0.5 as "0,5", as a French console does.</summary>
        static void UseDecimalComma()
        {
            // InvariantCulture is read-only, so it is cloned to get a writable culture whose
            // decimal separator can be changed.
            CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
        }

        [Fact]
        public void EveryOptionWrittenIsReadBackAtTheNextStartWhateverTheCulture()
        {
            string saveDir = GameDriver.Play(typeof(OptionsTests), nameof(WriteEveryOptionScript));
            GameDriver.Play(typeof(OptionsTests), nameof(ReadEveryOptionScript), saveDir);
        }

        static IEnumerable WriteEveryOptionScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            // The comma culture is set before saving, so any number written with the current
            // culture would come out as "0,5".
            UseDecimalComma();
            d.Screens.LoadLanguage(ScreenManager.AvailableLanguages.FRENCH);
            Global.MusicVolume = 0.125f;
            Global.SoundVolume = 0.5f;
            Global.MusicPopupOn = false;
            Global.AvatarMode = true;
            Global.QuestManager.DefeatedGoldManticore = true;
            // Keys.B + i gives each control its own key, and the 13 values match the range checked
            // on reading.
            for (int i = 0; i < (int)InputState.Controls.COUNT; i++)
                d.Screens.input.KeyControls[i] = Keys.B + i;
            // The options are saved directly rather than through the options menu.
            Global.QuestManager.SaveOptions();
        }

        static IEnumerable ReadEveryOptionScript(GameDriver d)
        {
            // The culture is set before the game starts, so the options are read back under the
            // comma culture as well.
            UseDecimalComma();
            yield return d.ToMainMenu();
            Assert.Equal((int)ScreenManager.AvailableLanguages.FRENCH, LanguageXML.LanguageID);
            Assert.Equal(0.125f, Global.MusicVolume);
            Assert.Equal(0.5f, Global.SoundVolume);
            Assert.False(Global.MusicPopupOn);
            Assert.True(Global.AvatarMode);
            Assert.True(Global.QuestManager.DefeatedGoldManticore);
            Assert.Equal(Enumerable.Range(0, 13).Select(i => Keys.B + i), d.Screens.input.KeyControls);
        }
        #endregion
    }
}
