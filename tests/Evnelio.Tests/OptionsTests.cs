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
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<OptionScreen>();
        }

        /// <summary>Holds a key for at least the given number of frames.</summary>
        static IEnumerable Hold(GameDriver d, Keys key, int frames)
        {
            d.Hold(key);
            yield return d.Until(() => Keyboard.GetState().IsKeyDown(key), key + " down");
            yield return d.Frames(frames);
            d.Release(key);
            yield return d.Until(() => Keyboard.GetState().IsKeyUp(key), key + " up");
            yield return d.Frames(3);
        }

        /// <summary>A protected or private field of a game object.</summary>
        static T Field<T>(object owner, string name)
        {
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
            yield return Hold(d, Keys.Left, 20);            // music slider
            yield return d.Press(Keys.Down);
            yield return Hold(d, Keys.Left, 10);            // sound slider
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);               // language: French
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);               // song pop-up: off
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);               // avatar mode: on
            Assert.InRange(Global.MusicVolume, 0.01f, 0.25f);
            Assert.InRange(Global.SoundVolume, 0.01f, 0.9f);
            yield return d.Press(Keys.Escape);              // saves, and the main menu comes back in French
            yield return d.UntilScreen<MainMenuScreen>();
        }

        static IEnumerable ReadOptionsBackScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            string[] saved = OptionsFile(EasyStorage.SaveDevice.Folder);
            Assert.Equal((int)ScreenManager.AvailableLanguages.FRENCH, LanguageXML.LanguageID);
            Assert.Equal(float.Parse(saved[1], CultureInfo.InvariantCulture), Global.MusicVolume);
            Assert.InRange(Global.MusicVolume, 0.01f, 0.25f);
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
            Assert.Equal(((int)Keys.J).ToString(), OptionsFile(saveDir)[6 + (int)InputState.Controls.MENU_DOWN]);
        }

        static IEnumerable RebindScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            yield return ToOptions(d);
            yield return d.Press(Keys.Up);                  // wraps to Controls
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<ControlsScreen>();
            for (int i = 0; i < 3; i++)
                yield return d.Press(Keys.Down);            // the keyboard key of Menu down
            yield return d.Press(Keys.Enter);
            yield return d.Press(Keys.J);
            Assert.Equal(Keys.J, d.Screens.input.KeyControls[(int)InputState.Controls.MENU_DOWN]);
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<OptionScreen>();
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
            Assert.Equal(LanguageXML.Strings[11], Field<MenuEntry[,]>(d.Top(), "m_menuEntries")[0, 1].Text);

            Guide.IsTrialMode = false;
            // A finished game, every power at its last level, closed by the game's own code.
            QuestManager quests = Global.QuestManager;
            quests.GameProg = QuestManager.GameProgress.END_GAME;
            for (int i = 0; i < 9; i++)
                quests.SetQuestLevel(i, 5);
            quests.CloseSave("Dawnbreaker");
            yield return d.Press(Keys.Enter);               // Armory
            yield return d.Until(() => d.Screen<ArmoryScreen>() != null && d.Screen<ArmoryScreen>().Loaded, "the armory");
            ArmoryScreen armory = d.Screen<ArmoryScreen>();
            Assert.Equal("Dawnbreaker", Field<MenuEntry[,]>(armory, "m_menuEntries")[0, 0].Text);
            Assert.Equal(5, Field<MenuDot[,]>(armory, "m_dots")[2, 2].DotAmount);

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
            yield return d.Until(() => Field<float>(d.Screens, "m_musicPopupAlpha") >= 1, "the song pop-up");
            Assert.Equal("Frame of Minds\nby Orin Hale", popup.Text);
            Song menuSong = d.Screens.Game.Content.Load<Song>("Audio/Music/mus_evnelio");
            Assert.Same(menuSong, MediaPlayer.Queue.ActiveSong);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            yield return d.ToMainMenu();
            Assert.Same(menuSong, MediaPlayer.Queue.ActiveSong);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
        }
        #endregion
    }
}
