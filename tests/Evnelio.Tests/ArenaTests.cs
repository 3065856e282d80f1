using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EasyStorage;
using Evnelio.Quests;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Evnelio.Tests
{
    public class ArenaTests
    {
        [Fact]
        public void EndGameArenaLeadsToVictoryNamingCreditsAndTheClosedSave()
        {
            string saves = GameDriver.Play(typeof(ArenaTests), nameof(EndGameScript));
            string[] closed = File.ReadAllLines(Path.Combine(saves, Global.containerName, Global.fileName_closedSave + "1"));
            Assert.Equal("SwordName=Brand", closed[0]);
            Assert.Equal("GameProg=" + (int)QuestManager.GameProgress.END_GAME, closed[3]);
            Assert.Equal("-1", File.ReadAllText(Path.Combine(saves, Global.containerName, Global.fileName_save + "1")).Trim());
        }

        static IEnumerable EndGameScript(GameDriver d)
        {
            yield return d.ToVillage();
            // The + cheat completes the tracked quest; the smith's three lines (5 levels each)
            // and the chemist's first quest make the 16 claims that end the game. Before the
            // first + the village keeps the cursor on its right half.
            yield return d.Press(Keys.Add);
            yield return d.Press(Keys.Left);
            yield return d.Press(Keys.Left);
            for (int line = 0; line < 3; line++)
            {
                for (int level = 0; level < 5; level++)
                {
                    yield return d.Press(Keys.Add);
                    yield return Claim(d, line, level < 4 ? line : line < 2 ? line + 1 : -1);
                }
            }
            yield return d.Press(Keys.Left);
            yield return Claim(d, -1, 0);
            yield return d.Press(Keys.Add);
            yield return Claim(d, 0, -1, false);
            Assert.Equal(QuestManager.GameProgress.END_GAME, Global.QuestManager.GameProg);
            yield return Accept(d);
            yield return UntilArena(d);

            // Killing the first wave opens the doors of the second (a fly counts once its body
            // lands, so a few more may fall first); then the arena's own cheat (+) ends it as a
            // partial clear.
            yield return KillUntil(d, () => DoorOpen(0) && DoorOpen(1), "the first wave");
            yield return d.Press(Keys.Add);
            yield return d.UntilScreen<ArenaEndScreen>();
            Assert.False(Global.QuestManager.DefeatedGoldManticore);
            yield return Accept(d);
            yield return d.UntilScreen<VictoryScreen>(20);
            // Naming the sword: the keyboard stand-in gives back the default name.
            yield return Accept(d);
            yield return Accept(d);
            yield return d.UntilScreen<CreditsScreen>();
        }

        [Fact]
        public void EachArenaWaveClearedOpensTheNextAndTheLastEndsItGold()
        {
            GameDriver.Play(typeof(ArenaTests), nameof(WavesScript));
        }

        static IEnumerable WavesScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            LoadingScreen.Load(d.Screens, true, PlayerIndex.One, new GameplayScreen(GameplayScreen.GameLevel.ARENA));
            yield return UntilArena(d);
            // Kills are counted through ModDied, as each enemy's death reports them.
            int[] waves = { 14, 7, 6, 8, 7, 5, 3, 2, 9, 1 };
            for (int wave = 0; wave < waves.Length; wave++)
            {
                for (int kill = 1; kill < waves[wave]; kill++)
                    Global.Game.ModDied(0);
                Assert.False(wave < 9 && DoorOpen(2 * wave), "wave " + wave + " opened a kill early");
                Global.Game.ModDied(0);
                if (wave < 9)
                {
                    Assert.True(DoorOpen(2 * wave) && DoorOpen(2 * wave + 1), "wave " + wave + " cleared left its doors shut");
                    Assert.False(wave < 8 && DoorOpen(2 * wave + 2), "wave " + wave + " opened the next wave's doors too");
                }
                yield return d.Frames(2);
            }
            yield return d.UntilScreen<ArenaEndScreen>();
            Assert.True(Global.QuestManager.DefeatedGoldManticore);
        }

        [Fact]
        public void ClosedSavesAreNumberedInTurnAndReadBackForTheArmory()
        {
            string folder = Path.Combine(Path.GetTempPath(), "evnelio-tests-" + System.Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable(SaveDevice.FolderVariable, folder);
            SharedSaveDevice device = new SharedSaveDevice();
            device.PromptForDevice();
            device.Update(new GameTime());
            Global.SaveDevice = device;
            QuestManager quests = Global.QuestManager = new QuestManager();
            quests.LoadContent(new Microsoft.Xna.Framework.Content.ContentManager(new GameServiceContainer(), Path.Combine(System.AppContext.BaseDirectory, "Content")));
            Global.SaveGameID = 2;

            // Before the end of the game nothing is closed.
            quests.GameProg = QuestManager.GameProgress.MID_GAME;
            quests.CloseSave("Early");
            Assert.False(Global.SaveDevice.FileExists(Global.containerName, Global.fileName_closedSave + "1"));

            quests.GameProg = QuestManager.GameProgress.END_GAME;
            quests.SetQuestLevel(0, 5);
            quests.CloseSave("First");
            quests.HardReset();
            quests.SetQuestLevel(4, 2);
            quests.CloseSave("Second");
            Assert.Equal("-1", File.ReadAllText(Path.Combine(folder, Global.containerName, Global.fileName_save + "2")).Trim());

            string name;
            int difficulty;
            int[] first = quests.ProcessPowerLevels(Global.fileName_closedSave + "1", out name, out difficulty);
            Assert.Equal("First", name);
            Assert.Equal(new[] { 5, 0, 0, 0, 0, 0, 0, 0, 0 }, first);
            int[] second = quests.ProcessPowerLevels(Global.fileName_closedSave + "2", out name, out difficulty);
            Assert.Equal("Second", name);
            Assert.Equal(new[] { 0, 0, 0, 0, 2, 0, 0, 0, 0 }, second);
        }

        #region Script helpers
        /// <summary>
        /// From the village, the quest giver under the cursor: claims the row claimRow (or none at
        /// -1), tracks the row trackRow (or none at -1), and goes back to the village.
        /// </summary>
        static IEnumerable Claim(GameDriver d, int claimRow, int trackRow, bool back = true)
        {
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<QuestScreen>();
            int row = 0;
            if (claimRow >= 0)
            {
                for (; row < claimRow; row++)
                    yield return d.Press(Keys.Down);
                yield return d.Press(Keys.Enter);
                yield return d.Frames(5);
            }
            if (trackRow >= 0)
            {
                for (; row < trackRow; row++)
                    yield return d.Press(Keys.Down);
                yield return d.Press(Keys.Enter);
                yield return Accept(d);
                yield return d.UntilScreen<QuestScreen>();
            }
            if (!back)
                yield break;
            yield return d.Press(Keys.Escape);
            yield return d.Until(() => !(d.Top() is QuestScreen), "the quest giver to close");
            // After the second claim the village opens the power log with a message over it.
            yield return d.Frames(40);
            while (d.Top() is MessageBoxScreen || d.Top() is PowerLogScreen)
            {
                yield return d.Frames(30);
                yield return d.Press(d.Top() is MessageBoxScreen ? Keys.Enter : Keys.Escape);
            }
            yield return d.UntilScreen<VillageScreen>();
        }

        /// <summary>Accepts the message box once it takes input (0.4 s after it opens).</summary>
        static IEnumerable Accept(GameDriver d)
        {
            yield return d.UntilScreen<MessageBoxScreen>(20);
            yield return d.Frames(30);
            yield return d.Press(Keys.Enter);
        }

        static IEnumerable UntilArena(GameDriver d)
        {
            // The loading screen stays under the level until the level ends it (LateInit).
            yield return d.Until(() => d.Top() is GameplayScreen && Global.LoadingScreen == null && d.Screen<LoadingScreen>() == null
                && Global.Game.gameLevel == GameplayScreen.GameLevel.ARENA, "the arena", 120);
        }

        /// <summary>Kills the nearest living enemy through its own damage, one every few frames.</summary>
        static IEnumerable KillUntil(GameDriver d, System.Func<bool> done, string what)
        {
            for (int i = 0; !done(); i++)
            {
                Assert.True(i < 60, "Killed in vain for " + what);
                KillNearest();
                yield return d.Frames(3);
            }
        }

        static void KillNearest()
        {
            GameplayScreen game = Global.Game;
            Vector2 player = game.Player.Position;
            Enemy nearest = game.GetEnemyIDsInRange(player, 10000f, false).Select(id => game.GetEnemy(id - 1))
                .OrderBy(e => Vector2.DistanceSquared(e.Polygon.Center, player)).FirstOrDefault();
            if (nearest != null)
                nearest.Damage(10000);
        }

        static bool DoorOpen(int id)
        {
            List<Door> doors = (List<Door>)typeof(Level).GetField("m_doors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Global.Game.Level);
            return !doors[id].Polygon.DistanceToggleable;
        }
        #endregion
    }
}
