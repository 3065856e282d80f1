/*
 * Tests the save slot rules directly, without starting the game, using a save device that writes
 * to a temporary folder of its own. xUnit builds a new instance for each test, so the constructor
 * runs before every one. It points the device at a new folder, gets the device ready, builds a
 * fresh QuestManager from the built content and selects slot 3. Most tests set progress, call
 * SaveContent, change the fields, then call LoadData and check what was restored. The found-item
 * test runs inside the real game through GameDriver, because the item's particle effect needs a
 * graphics device.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using EasyStorage;
using Evnelio.Particles;
using Evnelio.Quests;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XMLGameLibrary;
using Xunit;

namespace Evnelio.Tests
{
    /// <summary>
    /// The save slot rules, called directly: QuestManager writes and reads slots through the save
    /// device on a folder of the test's own, with the quests of the built content.
    /// </summary>
    public class SaveRulesTests
    {
        public SaveRulesTests()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each test gets a folder of
            // its own and starts with no slot files from other tests or earlier runs.
            string folder = Path.Combine(Path.GetTempPath(), "evnelio-rules-" + Guid.NewGuid().ToString("N"));
            // The folder is named before the device is created and prompted below.
            Environment.SetEnvironmentVariable(SaveDevice.FolderVariable, folder);
            SharedSaveDevice device = new SharedSaveDevice();
            device.PromptForDevice();
            device.Update(new GameTime());
            // The tests reach the device only through Global.SaveDevice, so the device is placed
            // there once it has been prompted and updated.
            Global.SaveDevice = device;
            // No level is running (another test in this process may have built one).
            Global.Game = null;
            // A new QuestManager for each test, so quest levels, levers and progress set by one
            // test cannot reach the next; its content is loaded from the Content folder beside the
            // test binaries.
            Global.QuestManager = new QuestManager();
            Global.QuestManager.LoadContent(new ContentManager(new GameServiceContainer(), Path.Combine(AppContext.BaseDirectory, "Content")));
            // Slot 3 is the one the asserts look for as fileName_save + "3".
            Global.SaveGameID = 3;
        }

        [Fact]
        public void ASlotIsWrittenOnlyAfterTheIntroductionAndReadsBackItsFields()
        {
            QuestManager quests = Global.QuestManager;
            // AFTER_REFINE is a stage inside the introduction, so the save just after it is
            // expected to write no file at all.
            quests.GameProg = QuestManager.GameProgress.AFTER_REFINE;
            quests.SaveContent();
            Assert.False(Global.SaveDevice.FileExists(Global.containerName, Global.fileName_save + "3"));

            quests.GameProg = QuestManager.GameProgress.MID_GAME;
            quests.Difficulty = 1;
            quests.LifeCastle = true;
            quests.ComboPopupPassedSoul = true;
            quests.Bounty = 250;
            quests.TrackedQuestID = new Vector2(4, 1);
            quests.SetQuestLevel(4, 1);
            quests.SetQuestObjCompletion(2, 0, true);
            quests.OpenLever(1, 7);
            Global.TimePlayed = new DateTime(1, 1, 1, 2, 30, 0);
            // Set to now so that almost no time counts from it, and the 2 h 30 min below should
            // read back unchanged.
            Global.StartPlayed = DateTime.Now;
            quests.SaveContent();

            // Each field is changed before the load, so the asserts can only pass if LoadData puts
            // the saved values back.
            quests.GameProg = QuestManager.GameProgress.BEFORE_COMMANDER;
            quests.Difficulty = 0;
            quests.LifeCastle = false;
            Global.TimePlayed = DateTime.MinValue;
            // LoadData returns false here, where the slot holds data, and true after DeleteSave,
            // so true marks an empty slot.
            Assert.False(quests.LoadData());

            Assert.Equal(QuestManager.GameProgress.MID_GAME, quests.GameProg);
            Assert.Equal(1, quests.Difficulty);
            Assert.True(quests.LifeCastle);
            Assert.False(quests.LifeNecro);
            Assert.True(quests.ComboPopupPassedSoul);
            Assert.Equal(250, quests.Bounty);
            Assert.Equal(new Vector2(4, 1), quests.TrackedQuestID);
            Assert.Equal(1, quests.GetQuestLineLevel(4));
            Assert.True(quests.GetQuest(2, 0).Objectives[0].Completed);
            Assert.True(quests.IsLeverOpen(1, 7));
            Assert.False(quests.IsLeverOpen(1, 8));
            // 1 is the one quest line raised to level 1; the completed objective and the open
            // lever do not count toward it.
            Assert.Equal(1, quests.TotalProgress);
            Assert.Equal(2, Global.TimePlayed.Hour);
            Assert.Equal(30, Global.TimePlayed.Minute);
        }

        [Fact]
        public void ADeletedSlotReadsEmptyAndClearsTheState()
        {
            QuestManager quests = Global.QuestManager;
            quests.GameProg = QuestManager.GameProgress.MID_GAME;
            quests.SetQuestLevel(0, 2);
            quests.SaveContent();

            // DeleteSave takes the slot number itself, the same 3 held in Global.SaveGameID.
            quests.DeleteSave(3);
            Assert.True(quests.LoadData());
            Assert.Equal(0, quests.GetQuestLineLevel(0));
            Assert.Equal(0, quests.TotalProgress);
        }

        [Fact]
        public void ADeathBeforeTheFirstSaveGoesBackToTheCommandersStage()
        {
            QuestManager quests = Global.QuestManager;
            // The champion slain, not yet claimed: nothing is saved at this stage.
            quests.GameProg = QuestManager.GameProgress.AFTER_KILLS;
            quests.SetQuestObjCompletion(0, 0, true);
            quests.SaveContent();

            // Built without running its constructor; the reset is expected to work on the quest
            // manager alone, with no level loaded.
            GameplayScreen level = (GameplayScreen)RuntimeHelpers.GetUninitializedObject(typeof(GameplayScreen));
            typeof(GameplayScreen).GetMethod("ResetQuestManagerToLast", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(level, null);

            // AFTER_KILLS was never saved, so the reset falls back to the stage before it that has
            // a save, and the objective completed after that is cleared.
            Assert.Equal(QuestManager.GameProgress.AFTER_COMMANDER, quests.GameProg);
            Assert.False(quests.GetQuest(0, 0).Objectives[0].Completed);
        }

        [Fact]
        public void MarkingTheCurrentQuestOfAFinishedLineChangesNothing()
        {
            QuestManager quests = Global.QuestManager;
            quests.SetQuestLevel(2, Global.maxLevel);
            // With the line already at maxLevel, marking its current quest complete must not raise
            // it past the limit.
            quests.SetQuestCompletions(2);
            Assert.Equal(Global.maxLevel, quests.GetQuestLineLevel(2));
        }

        [Fact]
        public void ALeverWithNoDoorIsRecordedOpen()
        {
            // Only the constructor's work is needed; the screen itself is thrown away.
            new GameplayScreen(GameplayScreen.GameLevel.CASTLE);
            Lever lever = new Lever(Matrix.CreateTranslation(3, 4, 0), Vector3.UnitZ, 1, 6);
            // An array of two empty entries, so the lever has door slots but no actual door.
            lever.Doors = new Door[2];
            lever.Activate(false);
            // The lever is recorded under the castle's level index and the lever number 6 that was
            // passed to its constructor.
            Assert.True(Global.QuestManager.IsLeverOpen((int)GameplayScreen.GameLevel.CASTLE, 6));
        }

        [Fact]
        public void AnItemBuiltCompletedDraws()
        {
            XMLItemBase xml = new XMLItemBase { ItemParts = new XMLItemPart[0], HitSound = "", CompleteSound = "" };
            // No parts and empty sound names, built already in the COMPLETION state.
            Item item = new Item(xml, ItemPart.ItemPartState.COMPLETION, Matrix.Identity, 0);
            item.Draw();
            // FirstFrame is cleared by the first Draw, even when the item was built completed.
            Assert.False(item.FirstFrame);
        }

        [Fact]
        public void DestroyingAFoundItemReleasesItsEffect()
        {
            GameDriver.Play(typeof(SaveRulesTests), nameof(FoundItemScript));
        }

        /// <summary>Needs the game for the item's particle effect; no quest is tracked.</summary>
        static IEnumerable FoundItemScript(GameDriver d)
        {
            // Yields once before doing any work, so the rest of the script runs inside a frame of
            // the running game.
            yield return null;
            GameplayScreen level = new GameplayScreen(GameplayScreen.GameLevel.NECRO);
            level.ScreenManager = Global.ScreenManager;
            level.content = new ContentManager(Global.ScreenManager.Game.Services, "Content");
            // -1, -1 stands for no tracked quest.
            Global.QuestManager.TrackedQuestID = -Vector2.One;
            XMLItemBase xml = new XMLItemBase { ItemParts = new XMLItemPart[0], HitSound = "", CompleteSound = "" };
            Item item = new Item(xml, ItemPart.ItemPartState.DURING, Matrix.Identity, 0);
            object fx = typeof(Item).GetField("m_questFX", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item);
            // The effect's vertex buffer is read before Find and Destroy, so it can still be
            // checked after Destroy has released it.
            VertexBuffer buffer = (VertexBuffer)typeof(ParticleSystem).GetField("m_vertexBuffer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fx);
            item.Find();
            item.Destroy();
            Assert.True(buffer.IsDisposed);
        }
    }
}
