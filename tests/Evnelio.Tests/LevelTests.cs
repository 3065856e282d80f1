using System;
using System.Collections;
using System.Linq;
using Evnelio.Quests;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Evnelio.Tests
{
    /// <summary>
    /// Playing a level and leaving it, on the real game: a new game's first quest is the
    /// troglodyte champion in the Necropolis, the village's first level entry.
    /// </summary>
    public class LevelTests
    {
        #region Job 8: play a level
        [Fact]
        public void AttacksKillTheTroglodytesAndTheChampionsObjectiveCompletes()
        {
            GameDriver.Play(typeof(LevelTests), nameof(ChampionScript));
        }

        static IEnumerable ChampionScript(GameDriver d)
        {
            yield return ToNecropolis(d);
            Objective champion = Global.QuestManager.TrackedQuest.Objectives[0];
            Assert.False(champion.Completed);
            // A troglodyte stands before the champion: walk right and strike whatever is in reach.
            for (int i = 0; i < 400 && !champion.Completed; i++)
            {
                if (Global.Game.GetEnemyIDsInRange(Global.Game.Player.Position, 3.5f, false).Length > 0)
                {
                    yield return d.Press(Keys.A);
                }
                else
                {
                    d.Hold(Keys.Right);
                    yield return d.Frames(10);
                    d.Release(Keys.Right);
                }
            }
            Assert.True(champion.Completed);
            Assert.False(Global.Game.GetEnemy(0).Alive);
            Assert.Equal(QuestManager.GameProgress.AFTER_KILLS, Global.QuestManager.GameProg);
            yield return d.UntilScreen<MessageBoxScreen>();
        }
        #endregion

        #region Job 9: leave a level
        [Fact]
        public void ReturnToVillageFromThePauseMenuCountsDownThenLoadsTheVillage()
        {
            GameDriver.Play(typeof(LevelTests), nameof(ReturnScript));
        }

        static IEnumerable ReturnScript(GameDriver d)
        {
            yield return ToNecropolis(d);
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<PauseMenuScreen>();
            // Power log, map, options, help, then "Return to village".
            for (int i = 0; i < 4; i++)
                yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<MessageBoxScreen>();
            yield return PressUntil(d, Keys.Enter, () => d.Top() is GameplayScreen);
            Assert.True(Global.Game.Returning);
            yield return d.Until(() => d.Screen<VillageScreen>() != null, "the village", 15);
            Assert.Null(Global.Game);
        }

        [Fact]
        public void DeathShowsTheDeathScreenThenTheVillage()
        {
            GameDriver.Play(typeof(LevelTests), nameof(DeathScript));
        }

        static IEnumerable DeathScript(GameDriver d)
        {
            yield return ToNecropolis(d);
            // Stand by the first troglodyte and let it strike.
            d.Hold(Keys.Right);
            yield return d.Until(() => Global.Game.GetEnemyIDsInRange(Global.Game.Player.Position, 3.5f, false).Length > 0, "the troglodyte");
            d.Release(Keys.Right);
            yield return d.Until(() => d.Screen<DeathScreen>() != null, "the death screen", 240);
            Assert.Null(Global.Game);
            yield return d.Until(() => d.Screen<VillageScreen>() != null, "the village", 15);
        }
        #endregion

        #region Helpers
        /// <summary>New game in the first slot, then the village's first entry, the Necropolis.</summary>
        static IEnumerable ToNecropolis(GameDriver d)
        {
            yield return d.ToMainMenu();
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<SaveSelectScreen>();
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<DifficultyScreen>();
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<CommanderScreen>();
            // The commander takes no answer until his intro has played.
            yield return PressUntil(d, Keys.Enter, () => d.Top() is VillageScreen && d.Top().ScreenState == ScreenState.Active);
            yield return d.Press(Keys.Enter);
            // The level opens with the tutorial's message.
            yield return d.UntilScreen<MessageBoxScreen>(120);
            Assert.Equal(GameplayScreen.GameLevel.NECRO, Global.Game.gameLevel);
            yield return PressUntil(d, Keys.Enter, () => d.Top() is GameplayScreen);
        }

        /// <summary>Presses the key again and again until the condition holds.</summary>
        static IEnumerable PressUntil(GameDriver d, Keys key, Func<bool> done)
        {
            for (int i = 0; i < 20 && !done(); i++)
            {
                yield return d.Press(key);
                yield return d.Frames(30);
            }
            Assert.True(done(), "no effect of " + key + "; screens: " + d.ScreenNames());
        }
        #endregion
    }
}
