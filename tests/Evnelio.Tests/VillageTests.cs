/*
 * These tests play the game through scripted key presses and check the village, quest giver, pause
 * menu and quest rules. Each [Fact] passes its class and a script name to GameDriver.Play, and the
 * script yields driver steps (presses, frame counts, waits for a screen or condition) while it
 * asserts on screens and on Global.QuestManager in between. ToVillage starts every script from a
 * new game standing in the village, and AcceptMessage checks and closes each message box along the
 * way. The rule tests at the end call QuestManager directly after LoadQuests replaces the global
 * manager, or build objects without constructors and fill their private fields by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Evnelio.Particles;
using Evnelio.Physics;
using Evnelio.Quests;
using Evnelio.SwordViewer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Evnelio.Tests
{
    /// <summary>
    /// Village, quest givers, pause menu and its pages (jobs 6, 7, 10), and the quest, tutorial
    /// and power rules they rest on.
    /// </summary>
    public class VillageTests
    {
        #region Jobs
        /// <summary>
        /// The whole test is the VillageScript iterator, found by name and stepped by
        /// GameDriver.Play.
        /// </summary>
        [Fact]
        public void VillageMovesBetweenSpotsOpensQuestGiverMapPauseAndALevelThatQuitsCleanly()
        {
            GameDriver.Play(typeof(VillageTests), nameof(VillageScript));
        }

        /// <summary>
        /// Walks the village: the quest giver two spots left of the starting spot, the map on Tab,
        /// the pause menu on Escape, then a level from the starting spot, quit back to the main
        /// menu.
        /// </summary>
        static IEnumerable VillageScript(GameDriver d)
        {
            yield return ToVillage(d);
            // The code's own quest cheat (number pad +) ends the tutorial, opening all six spots.
            yield return d.Press(Keys.Add);
            // After the cheat the highlighted spot is titled with string 76, and the same
            // assertion after two Lefts and two Rights shows the highlight has returned to it.
            Assert.Equal(LanguageXML.Strings[76], d.Screen<VillageScreen>().MenuTitle);
            yield return d.Press(Keys.Left);
            yield return d.Press(Keys.Left);
            Assert.Equal(LanguageXML.Strings[74], d.Screen<VillageScreen>().MenuTitle);
            // Enter on the spot titled 74 opens the quest screen, and Escape there returns to the
            // village.
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<QuestScreen>();
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<VillageScreen>();
            // Tab both opens the map from the village and closes it again.
            yield return d.Press(Keys.Tab);
            yield return d.UntilScreen<MapScreen>();
            yield return d.Press(Keys.Tab);
            yield return d.UntilScreen<VillageScreen>();
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<PauseMenuScreen>();
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<VillageScreen>();
            yield return d.Press(Keys.Right);
            yield return d.Press(Keys.Right);
            Assert.Equal(LanguageXML.Strings[76], d.Screen<VillageScreen>().MenuTitle);
            // Enter on the starting spot begins a level, which is loaded while a loading screen is
            // up.
            yield return d.Press(Keys.Enter);
            // The load thread ends with the load, so the game can exit after it.
            yield return d.Until(() => d.Screen<GameplayScreen>() != null && Global.LoadingScreen == null, "the level", 120);
            // Quit to the menu leaves no level behind for the village's map to read.
            yield return d.Until(() => Global.Game.ScreenState == ScreenState.Active && d.Top() is GameplayScreen, "the level to start", 60);
            // From the level's pause menu, one Up press then Enter picks the entry whose
            // confirmation shows string 92.
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<PauseMenuScreen>();
            yield return d.Press(Keys.Up);
            yield return d.Press(Keys.Enter);
            yield return AcceptMessage(d, LanguageXML.Strings[92]);
            yield return d.UntilScreen<MainMenuScreen>();
            // After the quit no level object is left in Global.Game.
            Assert.Null(Global.Game);
        }

        [Fact]
        public void QuestGiverShowsPowersTracksSwitchesWithConfirmationAndClaimRaisesThePower()
        {
            GameDriver.Play(typeof(VillageTests), nameof(QuestGiverScript));
        }

        /// <summary>
        /// Claims, tracks and switches quests at the blacksmith, watching the quest manager's line
        /// levels and tracked ID after each press.
        /// </summary>
        static IEnumerable QuestGiverScript(GameDriver d)
        {
            QuestManager quests = Global.QuestManager;
            yield return ToVillage(d);
            yield return d.Press(Keys.Add);
            Assert.True(quests.GetQuest(0, 0).Completed);
            yield return d.Press(Keys.Left);
            yield return d.Press(Keys.Left);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<QuestScreen>();
            // The three powers of the blacksmith.
            foreach (int name in new[] { 104, 107, 101 })
            {
                // Each Down press moves the highlight, and the title after each press is checked
                // against strings 104, 107 and 101 in turn.
                yield return d.Press(Keys.Down);
                Assert.Equal(LanguageXML.Strings[name], d.Screen<QuestScreen>().MenuTitle);
            }
            // Claim the completed quest: the power gains a level.
            Assert.Equal(0, quests.GetQuestLineLevel(0));
            yield return d.Press(Keys.Enter);
            Assert.Equal(1, quests.GetQuestLineLevel(0));
            // Track the next quest of that power.
            yield return d.Press(Keys.Enter);
            yield return AcceptMessage(d, quests.GetQuest(0, 1).Text);
            Assert.Equal(new Vector2(0, 1), quests.TrackedQuestID);
            // A quest half done in a level (the warlord of Refine V slain, the troglodytes not yet).
            quests.SetQuestLevel(0, 4);
            quests.TrackedQuestID = new Vector2(0, 4);
            // Reporting kill 5004 completes one of quest (0, 4)'s two objectives, leaving it in
            // progress.
            quests.UpdateTrackedQuest(5004, Quest.QuestType.KILL);
            Assert.True(quests.TrackedQuest.InProgress());
            // Switching to another power asks first, then drops that progress.
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);
            yield return AcceptMessage(d, LanguageXML.Strings[84]);
            yield return AcceptMessage(d, quests.GetQuest(1, 0).Text);
            Assert.Equal(new Vector2(1, 0), quests.TrackedQuestID);
            // Objective 0 of quest (0, 4) is cleared by the switch.
            Assert.False(quests.GetQuest(0, 4).Objectives[0].Completed);
        }

        [Fact]
        public void PauseMenuOpensPowerLogWithSwordViewerMapHelpPagesAndCreditsOpenAndClose()
        {
            GameDriver.Play(typeof(VillageTests), nameof(PauseScript));
        }

        /// <summary>
        /// Goes through each pause menu page in turn and finally reaches the credits from the main
        /// menu.
        /// </summary>
        static IEnumerable PauseScript(GameDriver d)
        {
            yield return ToVillage(d);
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<PauseMenuScreen>();
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<PowerLogScreen>();
            // Opening the power log creates the global sword viewer, and the 30 frames let it run
            // before it is closed.
            Assert.NotNull(Global.SwordViewer);
            yield return d.Frames(30);
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<PauseMenuScreen>();
            // The viewer is released once the power log has faded off and is removed.
            yield return d.Until(() => !d.Screens.GetScreens().OfType<PowerLogScreen>().Any(), "the power log to be removed");
            Assert.Null(Global.SwordViewer);
            // Reopened, the viewer keeps its sword and takes each power's level anew: demon blood
            // from its own line, not from the time spell's.
            Global.QuestManager.SetQuestLevel(4, 2);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<PowerLogScreen>();
            Assert.Equal(2, Field<DemonBloodView>(Global.SwordView, "m_demonBlood").Level);
            yield return d.Frames(30);
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<PauseMenuScreen>();
            // From the power log entry, one Down then Enter opens the map; two more Downs then
            // Enter open the help.
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<MapScreen>();
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<PauseMenuScreen>();
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<HelpScreen>();
            // The help page number is read before and after Right, which must advance it by
            // exactly one.
            int page = Field<int>(d.Top(), "m_pageNum");
            yield return d.Press(Keys.Right);
            Assert.Equal(page + 1, Field<int>(d.Top(), "m_pageNum"));
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<PauseMenuScreen>();
            // Quit to Menu, confirmed, then the credits from the main menu.
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);
            // Quitting from the village's pause menu asks with string 93, a different string from
            // the level's 92.
            yield return AcceptMessage(d, LanguageXML.Strings[93]);
            yield return d.UntilScreen<MainMenuScreen>();
            // Four Downs from the main menu's first entry reach the credits.
            for (int i = 0; i < 4; i++)
                yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<CreditsScreen>();
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<MainMenuScreen>();
        }
        #endregion

        #region Rules in a game
        [Fact]
        public void TutorialAdvancesThroughClaimingRefineThenTrackingAnotherPower()
        {
            GameDriver.Play(typeof(VillageTests), nameof(TutorialScript));
        }

        /// <summary>
        /// Steps the tutorial's game progress through the blacksmith: AFTER_KILLS, then
        /// AFTER_REFINE on the claim, then AFTER_CONCLUSION once another power is tracked.
        /// </summary>
        static IEnumerable TutorialScript(GameDriver d)
        {
            QuestManager quests = Global.QuestManager;
            yield return ToVillage(d);
            // As after the first level: its objective is complete.
            quests.GameProg = QuestManager.GameProgress.AFTER_KILLS;
            // Kill 5000 reported to the tracked quest completes its objective, as the first level
            // would.
            quests.UpdateTrackedQuest(5000, Quest.QuestType.KILL);
            yield return d.Press(Keys.Left);
            yield return d.Press(Keys.Left);
            yield return d.Press(Keys.Enter);
            yield return d.Until(() => d.Screen<QuestScreen>() != null, "the blacksmith");
            // Opening the blacksmith at this stage shows string 135 before the screen takes input.
            yield return AcceptMessage(d, LanguageXML.Strings[135]);
            yield return d.Press(Keys.Enter);
            Assert.Equal(QuestManager.GameProgress.AFTER_REFINE, quests.GameProg);
            yield return AcceptMessage(d, LanguageXML.Strings[136]);
            // The tutorial asks for another power than Refine.
            yield return d.Press(Keys.Enter);
            // Asking to track Refine again is refused with string 137, and the progress stays at
            // AFTER_REFINE.
            yield return AcceptMessage(d, LanguageXML.Strings[137]);
            Assert.Equal(QuestManager.GameProgress.AFTER_REFINE, quests.GameProg);
            yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);
            yield return AcceptMessage(d, quests.GetQuest(1, 0).Text);
            // Tracking quest (1, 0) ends the tutorial and is followed by string 138.
            Assert.Equal(QuestManager.GameProgress.AFTER_CONCLUSION, quests.GameProg);
            Assert.Equal(new Vector2(1, 0), quests.TrackedQuestID);
            yield return AcceptMessage(d, LanguageXML.Strings[138]);
        }

        [Fact]
        public void PowersTakeTheirQuestLineLevelsAndACombosPopupShowsOnce()
        {
            GameDriver.Play(typeof(VillageTests), nameof(ComboScript));
        }

        /// <summary>
        /// Sets power levels, starts a level and checks that the combo pop-up for the nuke appears
        /// and is marked as passed.
        /// </summary>
        static IEnumerable ComboScript(GameDriver d)
        {
            QuestManager quests = Global.QuestManager;
            yield return ToVillage(d);
            yield return d.Press(Keys.Add);
            // Strengthen 2 and Fire 1 give the nuke combo at level 1; Sharpen alone gives none.
            quests.SetQuestLevel(1, 2);
            quests.SetQuestLevel(6, 1);
            quests.SetQuestLevel(2, 1);
            // Enter on the starting spot starts a level, and the pop-up is awaited only once
            // Global.Game exists.
            yield return d.Press(Keys.Enter);
            yield return d.Until(() => d.Top() is MessageBoxScreen && Global.Game != null, "the combo pop-up", 120);
            Assert.Equal(LanguageXML.Strings[(int)LanguageXML.StringNames.T_COMBO_NUKE], Message(d.Top()));
            // Only the nuke's pop-up flag is set; the solar combo was not earned.
            Assert.True(quests.ComboPopupPassedNuke);
            Assert.False(quests.ComboPopupPassedSolar);
            Assert.True(Global.Game.Player.HasCombo());
            // Once the pop-up has passed, CheckNewCombos reports none of its four combos as new,
            // so the pop-up is not shown again.
            Assert.Equal(new bool[4], Global.Game.Player.CheckNewCombos());
        }
        #endregion

        #region Rules
        /// <summary>
        /// Only kill reports with a matching target count: of the four reports before 5006, the
        /// FIND report and one of the kills are ignored, giving 2/3.
        /// </summary>
        [Fact]
        public void TrackedQuestCountsOnlyItsOwnTypeAndTargetsAndCompletesAtTheObjectiveCount()
        {
            QuestManager quests = LoadQuests();
            // Strengthen II: slay 3 chewters.
            quests.TrackedQuestID = new Vector2(1, 1);
            Quest quest = quests.TrackedQuest;
            quests.UpdateTrackedQuest(1201, Quest.QuestType.KILL);
            quests.UpdateTrackedQuest(2201, Quest.QuestType.KILL);
            quests.UpdateTrackedQuest(1201, Quest.QuestType.FIND);
            quests.UpdateTrackedQuest(1101, Quest.QuestType.KILL);
            Assert.Equal("Slay chewters 2/3", quest.Objectives[0].ToString());
            Assert.False(quest.Completed);
            // The third matching kill reaches the count of 3 and completes the quest.
            quests.UpdateTrackedQuest(5006, Quest.QuestType.KILL);
            Assert.True(quest.Completed);
            Assert.Equal("Slay chewters 3/3", quest.Objectives[0].ToString());
            // Untracked quests hear nothing.
            quests.UpdateTrackedQuest(5005, Quest.QuestType.KILL);
            Assert.False(quests.GetQuest(1, 0).Completed);
        }

        [Fact]
        public void QuestWithTwoObjectivesIsInProgressUntilBothCompleteAndHardResetClearsIt()
        {
            // A quest is in progress while some but not all of its objectives are done, and
            // completed when every one is.
            QuestManager quests = LoadQuests();
            // Refine V: the warlord and 3 troglodytes.
            quests.TrackedQuestID = new Vector2(0, 4);
            Quest quest = quests.TrackedQuest;
            // Kill 5004 finishes the warlord objective; the three 3101 kills then finish the
            // troglodytes.
            quests.UpdateTrackedQuest(5004, Quest.QuestType.KILL);
            Assert.True(quest.InProgress());
            Assert.False(quest.Completed);
            for (int i = 0; i < 3; i++)
                quests.UpdateTrackedQuest(3101, Quest.QuestType.KILL);
            Assert.True(quest.Completed);
            Assert.False(quest.InProgress());
            // HardReset clears both the quest's completed flag and its objectives.
            quest.HardReset();
            Assert.False(quest.Completed);
            Assert.False(quest.Objectives[0].Completed);
        }

        [Fact]
        public void BountyGathersOnlyForTheBlacksmithsFirstLineAndClaimingClearsIt()
        {
            QuestManager quests = LoadQuests();
            quests.SetQuestLevel(0, 1);
            quests.TrackedQuestID = new Vector2(1, 0);
            quests.UpdateBounty(25);
            Assert.Equal(0, quests.Bounty);
            // Refine II: 40 gold.
            quests.TrackedQuestID = new Vector2(0, 1);
            quests.UpdateBounty(25);
            Assert.False(quests.TrackedQuest.Completed);
            // 25 plus 20 gold makes 45, enough for Refine II's 40, so the quest completes.
            quests.UpdateBounty(20);
            Assert.True(quests.TrackedQuest.Completed);
            quests.TrackedQuest.Confirm();
            Assert.Equal(0, quests.Bounty);
            Assert.Equal(2, quests.GetQuestLineLevel(0));
        }

        [Fact]
        public void LineLevelCountsConfirmedQuestsFromTheStartAndProgressionSumsTheLines()
        {
            // Quests (3, 0) and (3, 1) count, but (3, 2) is unconfirmed, so the count stops there
            // and (3, 3) adds nothing: level 2.
            QuestManager quests = LoadQuests();
            quests.GetQuest(3, 0).Confirm();
            quests.GetQuest(3, 1).Confirm();
            quests.GetQuest(3, 3).Confirm();
            quests.SetQuestLevel(8, 5);
            Assert.Equal(2, quests.GetQuestLineLevel(3));
            Assert.Equal(5, quests.GetQuestLineLevel(8));
            quests.CalculateProgression();
            Assert.Equal(7, quests.TotalProgress);
            int[,] levels = quests.GetPowerLevels();
            Assert.Equal(2, levels[1, 0]);
            Assert.Equal(5, levels[2, 2]);
        }

        [Fact]
        public void DemonBloodLaunchesASoulSyphonAtEverySecondEnemyHit()
        {
            // No graphics device: a gameplay screen that is never loaded, and a player, syphon and
            // demon blood that are not built, given only what a hit tick reads.
            GameplayScreen game = new GameplayScreen(GameplayScreen.GameLevel.NECRO);
            // A frame of half a second equals m_hitTime, so each UpdateHit call reaches a hit.
            CombatRulesTests.Set(game, "deltaTime", 0.5f);
            Player player = (Player)RuntimeHelpers.GetUninitializedObject(typeof(Player));
            CombatRulesTests.Set(player, "m_movementFacing", "RIGHT");
            CombatRulesTests.Set(game, "m_player", player);
            SoulSyphon syphon = (SoulSyphon)RuntimeHelpers.GetUninitializedObject(typeof(SoulSyphon));
            Soul[] souls = new Soul[5];
            for (int i = 0; i < souls.Length; i++)
                souls[i] = new Soul { TrailEmitter = new ParticleEmitter(null, 0, Vector3.Zero) };
            CombatRulesTests.Set(syphon, "m_level", 1);
            CombatRulesTests.Set(syphon, "m_souls", souls);
            // The per-level souls table and m_level are given here because an uninitialized object
            // holds none.
            CombatRulesTests.Set(syphon, "SOULS_PER_MOB", new[] { 0, 1, 2, 3, 4, 5 });
            CombatRulesTests.Set(player, "m_soulSyphon", syphon);
            // Two enemies in reach of the tendrils; dead, so the damage itself does nothing here.
            Polygon[] colliders = { LevelTests.Box(-1, 0, 1, 2, "Player"), LevelTests.Box(1, 0, 1, 2, "Enemy"), LevelTests.Box(2, 0, 1, 2, "Enemy") };
            CombatRulesTests.Set(game, "m_colliderList", new List<Polygon>(colliders));
            for (int i = 1; i < colliders.Length; i++)
            {
                Enemy enemy = (Enemy)RuntimeHelpers.GetUninitializedObject(typeof(Troglodyte));
                CombatRulesTests.Set(enemy, "m_aiState", "AIDEAD");
                CombatRulesTests.Set(enemy, "m_polygon", colliders[i]);
                Field<List<Enemy>>(game, "m_enemyList").Add(enemy);
            }
            DemonBlood blood = (DemonBlood)RuntimeHelpers.GetUninitializedObject(typeof(DemonBlood));
            CombatRulesTests.Set(blood, "m_hitting", true);
            CombatRulesTests.Set(blood, "m_hitTime", 0.5f);
            CombatRulesTests.Set(blood, "m_tendrilRange", 3f);
            CombatRulesTests.Set(blood, "m_darknessMax", 10);
            // The darkness limit and its emitter are filled in because the hit tick reads them.
            CombatRulesTests.Set(blood, "m_darknessMaxEmitter", new ParticleEmitter(null, 0, Vector3.Zero));
            // Each tick moves its points to the tendrils' reach before a player facing right.
            CombatRulesTests.Set(blood, "m_hitPolygon", LevelTests.Box(0, 0, 1, 2, null));

            // Two ticks of half a second, each hitting both enemies: four hits, two syphons.
            blood.UpdateHit(new GameTime());
            blood.UpdateHit(new GameTime());
            // Four enemy hits launch a soul on every second one, so the syphon's current soul
            // index reaches 2.
            Assert.Equal(2, Field<int>(syphon, "m_currentSoul"));
        }
        #endregion

        #region Helpers
        /// <summary>A new game to the village: Play, the first empty slot, Normal, the commander, the welcome.</summary>
        static IEnumerable ToVillage(GameDriver d)
        {
            // Starts a new game in the first empty save slot at Normal difficulty and brings it to
            // the commander.
            yield return d.ToMainMenu();
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<SaveSelectScreen>();
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<DifficultyScreen>();
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<CommanderScreen>();
            // The commander listens once his introduction has started.
            for (int i = 0; Global.QuestManager.GameProg != QuestManager.GameProgress.AFTER_COMMANDER; i++)
            {
                Assert.True(i < 30, "The commander did not take the confirmation");
                yield return d.Press(Keys.Enter);
                yield return d.Frames(20);
            }
            // The welcome message, string 131, gets up to 60 seconds because the village loads
            // first.
            yield return AcceptMessage(d, LanguageXML.Strings[131], 60);
            yield return d.UntilScreen<VillageScreen>();
        }

        /// <summary>Waits for a message box with the given text and accepts it.</summary>
        static IEnumerable AcceptMessage(GameDriver d, string text, float seconds = 30)
        {
            // The box is kept so the closing wait can tell when a different screen is on top.
            yield return d.UntilScreen<MessageBoxScreen>(seconds);
            GameScreen box = d.Top();
            Assert.Equal(text, Message(box));
            // A message box takes input after a short time.
            yield return d.Frames(40);
            yield return d.Press(Keys.Enter);
            yield return d.Until(() => d.Top() != box, "the message box to close");
        }

        static string Message(GameScreen box)
        {
            return Field<string>(box, "message");
        }

        static T Field<T>(object o, string name)
        {
            // GetField here finds only fields declared on the object's own runtime class, not
            // private fields of its base classes.
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        /// <summary>The quests from the built XML data; data content needs no graphics device.</summary>
        static QuestManager LoadQuests()
        {
            // No level is running (another test in this process may have built one).
            Global.Game = null;
            // A fresh manager keeps quest progress from earlier tests in the process from carrying
            // over.
            Global.QuestManager = new QuestManager();
            // The quest XML is read from the Content folder built beside the test binaries.
            Global.QuestManager.LoadContent(new ContentManager(new GameServiceContainer(), Path.Combine(AppContext.BaseDirectory, "Content")));
            return Global.QuestManager;
        }
        #endregion
    }
}
