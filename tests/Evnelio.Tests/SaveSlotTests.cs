/*
 * Plays save slot tasks on the real game through GameDriver. Each test hands Play a script whose
 * yields are driver steps (key presses, frame waits, waits for a screen type, nested scripts),
 * with asserts in between. ToSlots and ToVillage build on each other: the main menu to the slot
 * list, then slot 1 through difficulty and the commander to the village. The continue test plays
 * twice and passes the first play's result into the second. Private screen fields such as the slot
 * entries and message box text are read by reflection.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Evnelio.Quests;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Evnelio.Tests
{
    /// <summary>
    /// Jobs on the save slots, played on the real game: a new game, continuing a save, deleting one.
    /// </summary>
    public class SaveSlotTests
    {
        [Fact]
        public void NewGameOnAnEmptySlotGoesThroughDifficultyAndCommanderToTheVillage()
        {
            GameDriver.Play(typeof(SaveSlotTests), nameof(NewGameScript));
        }

        [Fact]
        public void ContinueIsRefusedInTrialAndReachesTheVillageWhenPaid()
        {
            // The string returned by the first play is handed to the second, so the continue
            // script runs against the save the first one wrote.
            string saves = GameDriver.Play(typeof(SaveSlotTests), nameof(FirstGameScript));
            GameDriver.Play(typeof(SaveSlotTests), nameof(ContinueScript), saves);
        }

        [Fact]
        public void DeletingASaveAfterConfirmationEmptiesTheSlot()
        {
            GameDriver.Play(typeof(SaveSlotTests), nameof(DeleteScript));
        }

        static IEnumerable NewGameScript(GameDriver d)
        {
            // A nested script is yielded like any other step; the first difficulty entry is
            // expected to give difficulty 0.
            yield return ToVillage(d);
            Assert.Equal(0, Global.QuestManager.Difficulty);
        }

        /// <summary>A new game in slot 1 that reaches the village and is saved there.</summary>
        static IEnumerable FirstGameScript(GameDriver d)
        {
            yield return ToVillage(d);
            // Thirty frames pass before each confirming press that follows a message, here and in
            // the scripts below.
            yield return d.Frames(30);
            yield return d.Press(Keys.Enter);   // the village's first message
            yield return d.UntilScreen<VillageScreen>();
            // As the number pad's + does (VillageScreen): the game past its introduction; the
            // village saves when a level is chosen.
            Global.QuestManager.GameProg = QuestManager.GameProgress.MID_GAME;
            // Choosing a level in the village is what saves, now that progress is past the
            // introduction.
            yield return d.Press(Keys.Enter);
            // Slot 1 is the first menu entry, which is why Slot(d, 0) is used everywhere else.
            Assert.True(Global.SaveDevice.FileExists(Global.containerName, Global.fileName_save + "1"));
        }

        static IEnumerable ContinueScript(GameDriver d)
        {
            yield return ToSlots(d);
            Assert.NotEqual(LanguageXML.Strings[(int)LanguageXML.StringNames.S_EMPTY], Slot(d, 0).Text);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<MessageBoxScreen>();
            // Trial mode is on at this point, so continuing is refused with the trial message, and
            // the slots come back once it is closed.
            Assert.Equal(LanguageXML.Strings[(int)LanguageXML.StringNames.S_TRIAL_CANT_LOAD], Field<string>(d.Top(), "message"));
            yield return d.Frames(30);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<SaveSelectScreen>();

            // With trial mode off, the same Enter on the same slot is expected to load it and
            // restore MID_GAME.
            Guide.IsTrialMode = false;
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<VillageScreen>();
            Assert.Equal(QuestManager.GameProgress.MID_GAME, Global.QuestManager.GameProg);
        }

        static IEnumerable DeleteScript(GameDriver d)
        {
            yield return d.ToMainMenu();
            // Slot 1 is written directly before the slot list opens, so the list shows it as full.
            Global.SaveGameID = 1;
            Global.QuestManager.GameProg = QuestManager.GameProgress.MID_GAME;
            Global.QuestManager.SaveContent();
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<SaveSelectScreen>();
            Assert.NotEqual(LanguageXML.Strings[(int)LanguageXML.StringNames.S_EMPTY], Slot(d, 0).Text);

            // A asks to delete the selected slot; the slot is only removed after the confirmation
            // below.
            yield return d.Press(Keys.A);
            yield return d.UntilScreen<MessageBoxScreen>();
            Assert.Equal(LanguageXML.Strings[(int)LanguageXML.StringNames.S_DELETE_CONFIRM], Field<string>(d.Top(), "message"));
            yield return d.Frames(30);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<SaveSelectScreen>();
            Assert.Equal(LanguageXML.Strings[(int)LanguageXML.StringNames.S_EMPTY], Slot(d, 0).Text);
            // Loading slot 1 by file name returns true, the result for an empty slot.
            Assert.True(Global.QuestManager.LoadData(Global.fileName_save + "1"));
        }

        #region Helpers
        /// <summary>Main menu, Play: the save slots.</summary>
        static IEnumerable ToSlots(GameDriver d)
        {
            yield return d.ToMainMenu();
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<SaveSelectScreen>();
        }

        /// <summary>Slot 1 (empty), Normal, the commander's intro, the village.</summary>
        static IEnumerable ToVillage(GameDriver d)
        {
            yield return ToSlots(d);
            Assert.Equal(LanguageXML.Strings[(int)LanguageXML.StringNames.S_EMPTY], Slot(d, 0).Text);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<DifficultyScreen>();
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<CommanderScreen>();
            Assert.Equal(QuestManager.GameProgress.BEFORE_COMMANDER, Global.QuestManager.GameProg);
            // The commander listens once his dark introduction (4 s) is over.
            yield return d.Until(() => Field<bool>(d.Top(), "m_started"), "the commander's intro");
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<MessageBoxScreen>();
            // The message box is on top, with the village already beneath it in the stack.
            Assert.NotNull(d.Screen<VillageScreen>());
            Assert.Equal(QuestManager.GameProgress.AFTER_COMMANDER, Global.QuestManager.GameProg);
        }

        static MenuEntry Slot(GameDriver d, int index)
        {
            // The entries form a 2-D array; the slots are read along its first index 0.
            return Field<MenuEntry[,]>(d.Top(), "m_menuEntries")[0, index];
        }

        static T Field<T>(object owner, string name)
        {
            // Walks up from the runtime type, because GetField with NonPublic does not return
            // private fields that are declared on a base class.
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            // Throws with the runtime type name and field name when no class in the chain declares
            // the field.
            throw new MissingFieldException(owner.GetType().Name + "." + name);
        }
        #endregion
    }
}
