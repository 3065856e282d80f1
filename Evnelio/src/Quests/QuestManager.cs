/*
 * Keeps a grid of quests, nine lines by Global.maxLevel levels, together with the tracked quest,
 * the bounty, and lever and flag state, and reads and writes all of it to save files. LoadContent
 * builds every Quest from the quest XML for the current language. UpdateQuests, UpdateTrackedQuest
 * and UpdateBounty then pass game events into the quests and refresh the on-screen quest text. A
 * line's level is the count of consecutive confirmed quests starting at level 0, and that count is
 * also the index of the line's next quest, so saving, loading, progress totals and power levels
 * all go through GetQuestLineLevel. Saves use a tagged "Name=value" layout, and an untagged layout
 * can still be read; LoadData starts with HardReset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.IO;

using XMLGameLibrary;

namespace Evnelio.Quests
{
    class QuestManager
    {
        // Quests
            // [line][level]
        protected Quest[,] m_quests = new Quest[9, Global.maxLevel];
        /// <summary>
        /// Sum of all nine line levels, recomputed by CalculateProgression after each save and
        /// load.
        /// </summary>
        public int TotalProgress;
        // Tracked Quest
        protected Vector2 m_trackedQuest = Vector2.Zero;
        // Sword Name
        public string SwordName;
        // Difficulty
        public int Difficulty;
        // Game Progress
        public enum GameProgress
        {
            /// <summary>
            /// Members are compared by their order: SaveContent needs GameProg &gt;=
            /// AFTER_CONCLUSION, and CloseSave needs &gt;= END_GAME. NONE is declared last, so it
            /// passes both checks. The int value is what gets saved, so reordering the members
            /// changes the meaning of stored files.
            /// </summary>
            BEFORE_COMMANDER,
            AFTER_COMMANDER,
            AFTER_KILLS,
            AFTER_REFINE,
            AFTER_CONCLUSION,
            MID_GAME,
            END_GAME,
            NONE
        }
        /// <summary>
        /// Written as its int value and cast back on load; a tagged save with no GameProg line
        /// loads as 0, which is BEFORE_COMMANDER.
        /// </summary>
        public GameProgress GameProg;
        // Arena
        public bool ArmoryArena;

        // Popup passed
        public bool ComboPopupPassedNuke;
        /// <summary>
        /// The four popup flags are cleared by HardReset and saved in both layouts.
        /// </summary>
        public bool ComboPopupPassedSolar;
        public bool ComboPopupPassedSoul;
        public bool ComboPopupPassedGhost;
        /// <summary>
        /// Saved by SaveOptions with the option settings instead of in a game save; HardReset
        /// leaves it untouched.
        /// </summary>
        public bool DefeatedGoldManticore;

        /// <summary>
        /// Saved and loaded in both layouts; HardReset leaves these three alone, so only a load
        /// changes them here.
        /// </summary>
        public bool LifeNecro;
        public bool LifeCastle;
        public bool LifeMine;

        /// <summary>
        /// Three rows of 25, indexed [level, id] by IsLeverOpen and OpenLever; saves write it row
        /// by row as 75 lines of True or False.
        /// </summary>
        protected bool[,] m_openLevers = new bool[3, 25];

        public bool VilQuestUpdate;
        public bool SecondQuestUpdate;

        // Bounty
        protected int m_bounty;
        protected bool m_tracking;


        /// <summary>
        /// Tag i is the key that LoadStep(i) looks for, so the first fifteen entries must stay in
        /// the order that SaveContent and CloseSave write them. Matching uses Contains, so a tag
        /// only needs to appear somewhere in its line.
        /// </summary>
        public string[] SaveTags = { "SwordName", "LastPlayed", "TimePlayed", "GameProg", "Difficulty", 
                                        "LifeNecro", "LifeCastle", "LifeMine", "ComboPopupPassedNuke", "ComboPopupPassedSolar",
                                        "ComboPopupPassedSoul", "ComboPopupPassedGhost", "Bounty", "TrackedQuestIDX", "TrackedQuestIDY",
                                        "PowerLevel", "ObjectiveCompletion", "LeverOpen"};

        /// <summary>
        /// Leaves every quest null. LoadContent must run before UpdateQuests, HardReset or any
        /// save, because those call methods on each entry.
        /// </summary>
        public QuestManager()
        {
            
        }

        /// <summary>
        /// Builds all 9 × Global.maxLevel quests from the quest XML array, which is read in
        /// line-major order.
        /// </summary>
        public void LoadContent(ContentManager _content)
        {
            XMLQuest[] questXML;

            // Language 0 reads XML/Quests; every other language id reads XML/QuestsFr.
            if (LanguageXML.LanguageID == 0)
            {
                questXML = _content.Load<XMLQuest[]>("XML/Quests");
            }
            else
            {
                questXML = _content.Load<XMLQuest[]>("XML/QuestsFr");
            }

            XMLObjective[] currentObjectiveXML;
            Objective[] currentObjective;
            int length;
            int idx;

            int powerNum = 0;
            // Both loops use the grid's own bounds, so the XML array must hold at least 9 ×
            // Global.maxLevel entries or indexing throws.
            for (int i = 0; i < m_quests.GetLength(0); i++)
            {
                for (int j = 0; j < m_quests.GetLength(1); j++)
                {
                    idx = i * Global.maxLevel + j;

                    // Read Quest Objective XML
                    currentObjectiveXML = questXML[idx].Objectives;
                    // A quest with no objectives in the XML gets an empty objective array.
                    length = currentObjectiveXML.Length;
                    currentObjective = new Objective[length];
                    for (int k = 0; k < length; k++)
                    {
                        currentObjective[k] = new Objective(currentObjectiveXML[k].Text,
                                                            currentObjectiveXML[k].TargetIDs,
                                                            currentObjectiveXML[k].TargetNumber);
                    }

                    // Read Quest XML
                    m_quests[i, j] = new Quest(currentObjective, questXML[idx].NecessaryObjectives);
                    m_quests[i, j].NPC = i / 3;
                    m_quests[i, j].PowerNum = powerNum;
                    m_quests[i, j].Name = questXML[idx].Name;
                    m_quests[i, j].Text = questXML[idx].Text;
                    // Direct cast of the XML number, so the XML values must match
                    // Quest.QuestType's numbering.
                    m_quests[i, j].Type = (Quest.QuestType)questXML[idx].Type;

                    XMLHotZone[] tempHotZone = questXML[idx].HotZoneNec;
                    m_quests[i, j].HotZoneNec = new Vector4[tempHotZone.Length];
                    for (int k = 0; k < m_quests[i, j].HotZoneNec.Length; k++)
                    {
                        // Packs each zone as (position X, position Y, width, height) through the
                        // Vector4(Vector2, float, float) constructor.
                        m_quests[i, j].HotZoneNec[k] = new Vector4(tempHotZone[k].Position, tempHotZone[k].Dimensions.X, tempHotZone[k].Dimensions.Y);
                    }

                    // The same packing is repeated for the Cas and Min zone sets, each kept in its
                    // own array.
                    tempHotZone = questXML[idx].HotZoneCas;
                    m_quests[i, j].HotZoneCas = new Vector4[tempHotZone.Length];
                    for (int k = 0; k < m_quests[i, j].HotZoneCas.Length; k++)
                    {
                        m_quests[i, j].HotZoneCas[k] = new Vector4(tempHotZone[k].Position, tempHotZone[k].Dimensions.X, tempHotZone[k].Dimensions.Y);
                    }

                    tempHotZone = questXML[idx].HotZoneMin;
                    m_quests[i, j].HotZoneMin = new Vector4[tempHotZone.Length];
                    for (int k = 0; k < m_quests[i, j].HotZoneMin.Length; k++)
                    {
                        m_quests[i, j].HotZoneMin[k] = new Vector4(tempHotZone[k].Position, tempHotZone[k].Dimensions.X, tempHotZone[k].Dimensions.Y);
                    }
                }
                // Advanced once per line, not per level, so every level of a line shares one power
                // number.
                powerNum++;
                if (powerNum == 3)
                {
                    powerNum = 0;
                }
            }

            m_trackedQuest = Vector2.Zero;
        }

        public void UnloadContent()
        {

        }

        /// <summary>
        /// Passes the event to every quest in the grid, tracked or not, then refreshes the quest
        /// text once.
        /// </summary>
        public void UpdateQuests(int _ID, Quest.QuestType _type)
        {
            for (int i = 0; i < m_quests.GetLength(0); i++)
            {
                for (int j = 0; j < m_quests.GetLength(1); j++)
                {
                    // Every entry must be loaded; a null entry here throws.
                    m_quests[i,j].Update(_ID, _type);
                }
            }

            // The text refresh is skipped while Global.Game is null; the quest state is updated
            // either way.
            if (Global.Game != null)
                Global.Game.UpdateQuestText();
        }

        public void UpdateTrackedQuest(int _ID, Quest.QuestType _type)
        {
            // (-1, -1) marks that no quest is tracked; note that this check reads the id through
            // Global.QuestManager.
            if (Global.QuestManager.TrackedQuestID != -Vector2.One)
            {
                // Unlike UpdateQuests, only the tracked quest receives the event.
                m_quests[(int)m_trackedQuest.X, (int)m_trackedQuest.Y].Update(_ID, _type);
                if (Global.Game != null)
                    Global.Game.UpdateQuestText();
            }
        }

        public void UpdateBounty(int _amount)
        {
            if (m_trackedQuest.X == 0)
            {
                // m_bounty is a running total, and that total, not _amount, is what goes to the
                // quest. Example: adding 40 and then 60 sends 40 and then 100.
                m_bounty += _amount;
                if (GetQuestLineLevel(0) <= 4)
                {
                    m_quests[0, GetQuestLineLevel(0)].Update(1, Quest.QuestType.BOUNTY, m_bounty);
                }
                if (Global.Game != null)
                {
                    Global.Game.UpdateBountyCounter();
                    Global.Game.UpdateQuestText();
                }
            }
        }

        public int Bounty
        {
            get { return m_bounty; }
            set { m_bounty = value; }
        }

        public Quest TrackedQuest
        {
            // Indexes straight into the grid with the tracked id, so callers need a tracked quest
            // set; (-1, -1) lies outside the array.
            get { return m_quests[(int)m_trackedQuest.X,(int)m_trackedQuest.Y]; }
        }

        public Vector2 TrackedQuestID
        {
            // X is the line and Y is the level. Both are stored as floats and truncated to ints
            // wherever they index the grid.
            get { return m_trackedQuest; }
            set { m_trackedQuest = value; }
        }

        public bool[,] OpenLevers
        {
            // Returns the array itself, so callers share the live lever state and can change it.
            get { return m_openLevers; }
            set { m_openLevers = value; }
        }

        /// <summary>
        /// Resets the tracked quest's progress unless that quest is already complete; nothing
        /// happens when no quest is tracked.
        /// </summary>
        public void ResetUncompleted()
        {
            if (Global.QuestManager.TrackedQuestID != -Vector2.One)
            {
                Quest tempQ = m_quests[(int)m_trackedQuest.X, (int)m_trackedQuest.Y];
                if (!tempQ.Completed)
                {
                    tempQ.Reset();
                }
            }
        }

        /// <summary>
        /// Joins the ToString of each objective whose Display is set, each followed by a newline
        /// and a space; returns an empty string when no objective is shown.
        /// </summary>
        protected string QuestDisplay(Vector2 _id)
        {
            Quest tempQ = m_quests[(int)_id.X, (int)_id.Y];
            string str = "";
            for (int i = 0; i < tempQ.Objectives.Length; i++)
            {
                if (tempQ.Objectives[i].Display)
                {
                    str += tempQ.Objectives[i].ToString() + "\n ";
                }
            }
            return str;
        }

        public string DisplayTracked()
        {
            return QuestDisplay(m_trackedQuest);
        }

        public Quest GetQuest(int _idx, int _idy)
        {
            // No bounds check; indexes outside 9 × Global.maxLevel throw.
            return m_quests[_idx, _idy];
        }

        public Quest GetQuest(Vector2 _id)
        {
            return GetQuest((int)_id.X, (int)_id.Y);
        }

        /// <summary>
        /// Counts confirmed quests from level 0 and stops at the first null or unconfirmed one.
        /// Example: confirmed, confirmed, unconfirmed, confirmed gives 2. The result is also the
        /// index of the line's next quest, and it equals Global.maxLevel once every quest in the
        /// line is confirmed.
        /// </summary>
        public int GetQuestLineLevel(int _questLine)
        {
            int level = 0;
            for (int i = 0; i < m_quests.GetLength(1); i++)
            {
                // The null check lets this run before LoadContent, in which case it returns 0.
                if (m_quests[_questLine, i] != null && m_quests[_questLine, i].Confirmed)
                {
                    level++;
                }
                else
                {
                    // Setting i to the bound ends the loop, the same as a break.
                    i = m_quests.GetLength(1);
                }
            }
            return level;
        }

        /// <summary>
        /// Returns progress to a new game: tracking at (0, 0), bounty 0, popups cleared, every
        /// lever closed and each quest hard reset. The sword name, difficulty, GameProg, the three
        /// Life flags, ArmoryArena and DefeatedGoldManticore are left as they are.
        /// </summary>
        public void HardReset()
        {
            m_trackedQuest = Vector2.Zero;
            Bounty = 0;
            ComboPopupPassedNuke = false;
            ComboPopupPassedSolar = false;
            ComboPopupPassedSoul = false;
            ComboPopupPassedGhost = false;

            for (int i = 0; i < m_openLevers.GetLength(0); i++)
            {
                for (int j = 0; j < m_openLevers.GetLength(1); j++)
                {
                    m_openLevers[i, j] = false;
                }
            }

            for (int i = 0; i < m_quests.GetLength(0); i++)
            {
                for (int j = 0; j < m_quests.GetLength(1); j++)
                {
                    // Each quest's own HardReset decides what it clears; this loop needs every
                    // entry loaded.
                    m_quests[i, j].HardReset();
                }
            }
        }

        /// <summary>
        /// Confirms levels 0 to _level − 1 and never clears a confirmation, so it relies on
        /// HardReset having run first; afterwards GetQuestLineLevel returns _level. A _level above
        /// the column count throws.
        /// </summary>
        public void SetQuestLevel(int _questLine, int _level)
        {
            for (int i = 0; i < _level; i++)
            {
                m_quests[_questLine, i].Confirmed = true;
            }
        }

        /// <summary>
        /// Marks the first unconfirmed quest of the line. A line with every quest confirmed has
        /// none left to mark.
        /// </summary>
        public void SetQuestCompletions(int _questLine)
        {
            // When every quest is confirmed, the level equals the column count and would index
            // past the end of the row.
            if (GetQuestLineLevel(_questLine) < m_quests.GetLength(1))
            {
                m_quests[_questLine, GetQuestLineLevel(_questLine)].Completed = true;
            }
        }

        /// <summary>
        /// Forces one objective of the line's next quest (the quest at index level) to complete or
        /// back to new, then has that quest recheck whether it is complete. Levels above 4, and
        /// objective indexes beyond the quest's list, are ignored.
        /// </summary>
        public void SetQuestObjCompletion(int _questLine, int _objective, bool _complete)
        {
            // Call SetQuestLevel first: the level selects the quest, so objectives set before it
            // would land on an earlier quest.
            if (GetQuestLineLevel(_questLine) <= 4 && m_quests[_questLine, GetQuestLineLevel(_questLine)].Objectives.Length > _objective)
            {
                if (_complete)
                {
                    m_quests[_questLine, GetQuestLineLevel(_questLine)].Objectives[_objective].CheatComplete();
                }
                else
                {
                    m_quests[_questLine, GetQuestLineLevel(_questLine)].Objectives[_objective].HardReset();
                }
                // Rechecks after each objective so the quest's completion follows the forced
                // objective states.
                m_quests[_questLine, GetQuestLineLevel(_questLine)].CheckComplete();
            }
        }

        /// <summary>
        /// Writes the current game to slot Global.SaveGameID in the tagged layout; nothing is
        /// written before AFTER_CONCLUSION.
        /// </summary>
        public void SaveContent()
        {
            try
            {
                if (Global.SaveDevice.IsReady && Global.QuestManager.GameProg >= GameProgress.AFTER_CONCLUSION && Global.SaveDevice.IsReady)
                {
                    // The delegate reads the fields when it runs, which may be after SaveAsync
                    // returns.
                    Global.SaveDevice.SaveAsync(
                        // The container for the file
                        Global.containerName,
                        // The path and filename of the file.
                        Global.fileName_save + Global.SaveGameID.ToString(),
                        // The action performed on the stream.
                         delegate(Stream stream)
                         {
                             // Write data to the stream,
                             using (StreamWriter writer = new StreamWriter(stream))
                             {
                                 // The sword name is written with no value, so a tagged load of
                                 // this file sets SwordName to an empty string.
                                 writer.WriteLine(SaveTags[0] + "=");
                                 // Invariant culture keeps the date text the same on any system;
                                 // LoadStep step 1 never parses this line.
                                 writer.WriteLine(SaveTags[1] + "=" + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                 // Adds this session's elapsed TimeSpan to the stored TimePlayed.
                                 // The sum is a DateTime, written in invariant culture so that
                                 // DateTime.Parse in LoadStep reads it back.
                                 writer.WriteLine(SaveTags[2] + "=" + (Global.TimePlayed + (DateTime.Now - Global.StartPlayed)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                 writer.WriteLine(SaveTags[3] + "=" + (int)GameProg);
                                 writer.WriteLine(SaveTags[4] + "=" + Difficulty);
                                 writer.WriteLine(SaveTags[5] + "=" + LifeNecro);
                                 writer.WriteLine(SaveTags[6] + "=" + LifeCastle);
                                 writer.WriteLine(SaveTags[7] + "=" + LifeMine);
                                 writer.WriteLine(SaveTags[8] + "=" + ComboPopupPassedNuke);
                                 writer.WriteLine(SaveTags[9] + "=" + ComboPopupPassedSolar);
                                 writer.WriteLine(SaveTags[10] + "=" + ComboPopupPassedSoul);
                                 writer.WriteLine(SaveTags[11] + "=" + ComboPopupPassedGhost);
                                 writer.WriteLine(SaveTags[12] + "=" + Global.QuestManager.Bounty);
                                 // Truncated to ints; a tracked id of (-1, -1) is saved as -1 and
                                 // -1.
                                 int x = (int)Global.QuestManager.TrackedQuestID.X;
                                 int y = (int)Global.QuestManager.TrackedQuestID.Y;
                                 writer.WriteLine(SaveTags[13] + "=" + x);
                                 writer.WriteLine(SaveTags[14] + "=" + y);
                                 // Each of the 9 lines writes exactly four lines: its level, then
                                 // three objective flags, for 36 lines in all.
                                 int QuestLevel = 0;
                                 Quest tempQ;

                                 for (int i = 0; i < 9; i++)
                                 {
                                     QuestLevel = Global.QuestManager.GetQuestLineLevel(i);
                                     writer.WriteLine(QuestLevel);

                                     // Above level 4, the flags come from the last confirmed quest
                                     // at level − 1; at 4 or below, from the next quest at index
                                     // level. Example: level 2 writes the objectives of quest [i,
                                     // 2].
                                     if (QuestLevel > 4)
                                     {
                                         tempQ = Global.QuestManager.GetQuest(i, QuestLevel - 1);
                                     }
                                     else
                                     {
                                         tempQ = Global.QuestManager.GetQuest(i, QuestLevel);
                                     }
                                     for (int j = 0; j < 3; j++)
                                     {
                                         // Quests with fewer than three objectives are padded with
                                         // False so every block keeps its four-line size.
                                         if (tempQ.Objectives.Length > j)
                                         {
                                             writer.WriteLine(tempQ.Objectives[j].Completed);
                                         }
                                         else
                                         {
                                             writer.WriteLine(false);
                                         }
                                     }
                                 }
                                 // 75 lever lines end the file, row by row, so the file holds 15
                                 // tagged + 36 + 75 = 126 lines.
                                 for (int i = 0; i < m_openLevers.GetLength(0); i++)
                                 {
                                     for (int j = 0; j < m_openLevers.GetLength(1); j++)
                                     {
                                         writer.WriteLine(m_openLevers[i, j]);
                                     }
                                 }
                             }
                         }
                    );
                    // Runs right after the write is scheduled; it reads only quest state.
                    CalculateProgression();
                }
            }
            catch
            {
                // Any exception, from the device or from setting up the writer, sends the player
                // back to the start screen.
                Global.ScreenManager.ReturnToStart();
            }
        }

        /// <summary>
        /// The same data in the untagged layout: one value per line, a blank first line, and no
        /// Difficulty line; LoadDataOLD reads this order.
        /// </summary>
        public void SaveContentOLD()
        {
            try
            {
                if (Global.SaveDevice.IsReady && Global.QuestManager.GameProg >= GameProgress.AFTER_CONCLUSION && Global.SaveDevice.IsReady)
                {
                    Global.SaveDevice.SaveAsync(
                        // The container for the file
                        Global.containerName,
                        // The path and filename of the file.
                        Global.fileName_save + Global.SaveGameID.ToString(),
                        // The action performed on the stream.
                         delegate(Stream stream)
                         {
                             // Write data to the stream,
                             using (StreamWriter writer = new StreamWriter(stream))
                             {
                                 // This position holds the sword name. An empty line reads back as
                                 // an empty name, which is not -1, so the file counts as a game.
                                 writer.WriteLine("");
                                 writer.WriteLine(DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                 writer.WriteLine((Global.TimePlayed + (DateTime.Now - Global.StartPlayed)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                 writer.WriteLine((int)GameProg);
                                 writer.WriteLine(LifeNecro);
                                 writer.WriteLine(LifeCastle);
                                 writer.WriteLine(LifeMine);
                                 writer.WriteLine(ComboPopupPassedNuke);
                                 writer.WriteLine(ComboPopupPassedSolar);
                                 writer.WriteLine(ComboPopupPassedSoul);
                                 writer.WriteLine(ComboPopupPassedGhost);
                                 writer.WriteLine(Global.QuestManager.Bounty);
                                 int x = (int)Global.QuestManager.TrackedQuestID.X;
                                 int y = (int)Global.QuestManager.TrackedQuestID.Y;
                                 writer.WriteLine(x);
                                 writer.WriteLine(y);
                                 int QuestLevel = 0;
                                 Quest tempQ;
                                 for (int i = 0; i < 9; i++)
                                 {
                                     QuestLevel = Global.QuestManager.GetQuestLineLevel(i);
                                     writer.WriteLine(QuestLevel);

                                     if (QuestLevel > 4)
                                     {
                                         tempQ = Global.QuestManager.GetQuest(i, QuestLevel - 1);
                                     }
                                     else
                                     {
                                         tempQ = Global.QuestManager.GetQuest(i, QuestLevel);
                                     }
                                     for (int j = 0; j < 3; j++)
                                     {
                                         if (tempQ.Objectives.Length > j)
                                         {
                                             writer.WriteLine(tempQ.Objectives[j].Completed);
                                         }
                                         else
                                         {
                                             writer.WriteLine(false);
                                         }
                                     }
                                 }
                                 for (int i = 0; i < m_openLevers.GetLength(0); i++)
                                 {
                                     for (int j = 0; j < m_openLevers.GetLength(1); j++)
                                     {
                                         writer.WriteLine(m_openLevers[i, j]);
                                     }
                                 }
                             }
                         }
                    );
                    CalculateProgression();
                }
            }
            catch
            {
                Global.ScreenManager.ReturnToStart();
            }
        }

        /// <summary>
        /// Loads the current slot, whose name is built from Global.fileName_save and
        /// Global.SaveGameID.
        /// </summary>
        public bool LoadData()
        {
            return LoadData(Global.fileName_save + Global.SaveGameID.ToString());
        }

        /// <summary>
        /// Resets everything, then reads the file. Returns true when no game was loaded: the device
        /// is not ready, the file is missing, or the slot holds the deleted marker -1.
        /// </summary>
        public bool LoadData(string _fileName)
        {
            HardReset();
            // ArmoryArena is not saved, so every load turns it off.
            ArmoryArena = false;

            bool fileEmpty = true;
            // Set inside the reader when the first line has no SwordName tag.
            bool oldSave = false;

            try
            {
                // Check to see whether the save exists.
                if (Global.SaveDevice.IsReady && Global.SaveDevice.FileExists(Global.containerName, _fileName))
                {
                    // Open the file.
                    Global.SaveDevice.Load(
                      // The container for the file.
                      Global.containerName,
                      // The path and filename to use. 
                      _fileName,
                      // The action to perform on the stream.
                        delegate(Stream stream)
                        {
                            // Read the data from the file.
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                string streamString = "";

                                streamString = reader.ReadLine();
                                // A tagged first line selects the tagged layout. A DeleteSave
                                // file's lone -1 has no tag, so it takes the untagged path, where
                                // it reads as empty.
                                if (streamString.Contains(SaveTags[0]))
                                {
                                    LoadStep(0, streamString);
                                    // A tagged file whose name value is -1 is treated as empty
                                    // too.
                                    if (SwordName != "-1")
                                    {
                                        fileEmpty = false;
                                        streamString = reader.ReadLine();
                                        // Steps 1–14 share one read-ahead line, which is replaced
                                        // only when the step found its tag, so a line whose
                                        // expected tag is missing is offered to the next step.
                                        // Example: with no Difficulty line, step 4 sees
                                        // LifeNecro=…, sets Difficulty to 0 and returns false, and
                                        // step 5 consumes the line.
                                        for (int i = 1; i < 15; i++)
                                        {
                                            // Step 14 reads no further line, so the quest block
                                            // below starts with the next ReadLine.
                                            if (LoadStep(i, streamString) && i != 14)
                                            {
                                                streamString = reader.ReadLine();
                                            }
                                        }

                                        // Each line's level must be set before its three objective
                                        // flags, which apply to the quest at that level; flags
                                        // saved for a level above 4 are read and then ignored.
                                        for (int i = 0; i < 9; i++)
                                        {
                                            SetQuestLevel(i, int.Parse(reader.ReadLine()));
                                            for (int j = 0; j < 3; j++)
                                            {
                                                SetQuestObjCompletion(i, j, bool.Parse(reader.ReadLine()));
                                            }
                                        }
                                        for (int i = 0; i < m_openLevers.GetLength(0); i++)
                                        {
                                            for (int j = 0; j < m_openLevers.GetLength(1); j++)
                                            {
                                                // The 75 lever lines close the file; a short file
                                                // makes bool.Parse fail on the null that ReadLine
                                                // returns.
                                                m_openLevers[i, j] = bool.Parse(reader.ReadLine());
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    oldSave = true;
                                }
                            }
                        }
                    );
                }

                // Checked after Load returns; the flag is only set inside the reading delegate.
                // The untagged reader does its own HardReset and progress count.
                if (oldSave)
                {
                    fileEmpty = LoadDataOLD(_fileName);
                }
            }
            catch
            {
                // A failed read or parse, such as a malformed number, returns to the start screen;
                // the empty flag is returned as far as reading got.
                Global.ScreenManager.ReturnToStart();
            }

            // Runs even after a failure, so TotalProgress reflects whatever was loaded.
            CalculateProgression();
            return fileEmpty;
        }

        /// <summary>
        /// Reader for the untagged layout written by SaveContentOLD, one value per line in a fixed
        /// order.
        /// </summary>
        public bool LoadDataOLD(string _fileName)
        {
            HardReset();
            ArmoryArena = false;

            bool fileEmpty = true;

            try
            {
                // Check to see whether the save exists.
                if (Global.SaveDevice.IsReady && Global.SaveDevice.FileExists(Global.containerName, _fileName))
                {
                    // Open the file.
                    Global.SaveDevice.Load(
                      // The container for the file.
                      Global.containerName,
                      // The path and filename to use. 
                      _fileName,
                      // The action to perform on the stream.
                        delegate(Stream stream)
                        {
                            // Read the data from the file.
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                // The first line is the sword name itself; -1 marks a deleted slot
                                // and leaves the result true.
                                SwordName = reader.ReadLine();
                                if (SwordName != "-1")
                                {
                                    fileEmpty = false;

                                    // Skips the last-played date.
                                    reader.ReadLine();
                                    Global.TimePlayed = DateTime.Parse(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                                    GameProg = (QuestManager.GameProgress)int.Parse(reader.ReadLine());
                                    // The untagged layout carries no difficulty, so it defaults to
                                    // 1.
                                    Difficulty = 1;
                                    LifeNecro = bool.Parse(reader.ReadLine());
                                    LifeCastle = bool.Parse(reader.ReadLine());
                                    LifeMine = bool.Parse(reader.ReadLine());
                                    ComboPopupPassedNuke = bool.Parse(reader.ReadLine());
                                    ComboPopupPassedSolar = bool.Parse(reader.ReadLine());
                                    ComboPopupPassedSoul = bool.Parse(reader.ReadLine());
                                    ComboPopupPassedGhost = bool.Parse(reader.ReadLine());
                                    Bounty = int.Parse(reader.ReadLine());
                                    int x = int.Parse(reader.ReadLine());
                                    int y = int.Parse(reader.ReadLine());
                                    TrackedQuestID = new Vector2(x, y);

                                    // Same quest and lever blocks as the tagged layout, read in
                                    // the same order.
                                    for (int i = 0; i < 9; i++)
                                    {
                                        SetQuestLevel(i, int.Parse(reader.ReadLine()));
                                        for (int j = 0; j < 3; j++)
                                        {
                                            SetQuestObjCompletion(i, j, bool.Parse(reader.ReadLine()));
                                        }
                                    }
                                    for (int i = 0; i < m_openLevers.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < m_openLevers.GetLength(1); j++)
                                        {
                                            m_openLevers[i, j] = bool.Parse(reader.ReadLine());
                                        }
                                    }
                                }
                            }
                        }
                    );
                }
            }
            catch
            {
                Global.ScreenManager.ReturnToStart();
            }

            CalculateProgression();
            return fileEmpty;
        }

        /// <summary>
        /// Archives the finished game as the next closed save, in the tagged layout with the given
        /// sword name, then marks the current slot deleted. It only writes at END_GAME or later.
        /// </summary>
        public void CloseSave(string _swordName)
        {
            int saveNum = 0;
            // Counts how many of closed slots 1–30 exist, and the new file takes number count + 1.
            // Example: slots 1, 2 and 3 present gives closed save 4.
            for (int i = 0; i < 30; i++)
            {
                try
                {
                    if (Global.SaveDevice.IsReady)
                    {
                        if (Global.SaveDevice.FileExists(Global.containerName, Global.fileName_closedSave + (i + 1).ToString()))
                        {
                            saveNum++;
                        }
                    }
                }
                catch
                {
                    // A failing existence check returns to start, but the loop and the save
                    // attempt still continue.
                    Global.ScreenManager.ReturnToStart();
                }
            }
            try
            {
                if (Global.SaveDevice.IsReady && Global.QuestManager.GameProg >= GameProgress.END_GAME && Global.SaveDevice.IsReady)
                {
                    // Taken now: DeleteSave below clears TimePlayed before the write may run.
                    DateTime timePlayed = Global.TimePlayed + (DateTime.Now - Global.StartPlayed);
                    Global.SaveDevice.SaveAsync(
                        // The container for the file
                        Global.containerName,
                        // The path and filename of the file.
                        Global.fileName_closedSave + (saveNum + 1).ToString(),
                        // The action performed on the stream.
                         delegate(Stream stream)
                         {
                             // Write data to the stream,
                             using (StreamWriter writer = new StreamWriter(stream))
                             {
                                 // Same lines as SaveContent, except that the sword name has a
                                 // value and time played uses the figure taken before the write.
                                 writer.WriteLine(SaveTags[0] + "=" + _swordName);
                                 writer.WriteLine(SaveTags[1] + "=" + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                 writer.WriteLine(SaveTags[2] + "=" + timePlayed.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                 writer.WriteLine(SaveTags[3] + "=" + (int)GameProg);
                                 writer.WriteLine(SaveTags[4] + "=" + Difficulty);
                                 writer.WriteLine(SaveTags[5] + "=" + LifeNecro);
                                 writer.WriteLine(SaveTags[6] + "=" + LifeCastle);
                                 writer.WriteLine(SaveTags[7] + "=" + LifeMine);
                                 writer.WriteLine(SaveTags[8] + "=" + ComboPopupPassedNuke);
                                 writer.WriteLine(SaveTags[9] + "=" + ComboPopupPassedSolar);
                                 writer.WriteLine(SaveTags[10] + "=" + ComboPopupPassedSoul);
                                 writer.WriteLine(SaveTags[11] + "=" + ComboPopupPassedGhost);
                                 writer.WriteLine(SaveTags[12] + "=" + Global.QuestManager.Bounty);
                                 int x = (int)Global.QuestManager.TrackedQuestID.X;
                                 int y = (int)Global.QuestManager.TrackedQuestID.Y;
                                 writer.WriteLine(SaveTags[13] + "=" + x);
                                 writer.WriteLine(SaveTags[14] + "=" + y);
                                 int QuestLevel = 0;
                                 Quest tempQ;
                                 for (int i = 0; i < 9; i++)
                                 {
                                     QuestLevel = Global.QuestManager.GetQuestLineLevel(i);
                                     writer.WriteLine(QuestLevel);

                                     if (QuestLevel > 4)
                                     {
                                         tempQ = Global.QuestManager.GetQuest(i, QuestLevel - 1);
                                     }
                                     else
                                     {
                                         tempQ = Global.QuestManager.GetQuest(i, QuestLevel);
                                     }
                                     for (int j = 0; j < 3; j++)
                                     {
                                         if (tempQ.Objectives.Length > j)
                                         {
                                             writer.WriteLine(tempQ.Objectives[j].Completed);
                                         }
                                         else
                                         {
                                             writer.WriteLine(false);
                                         }
                                     }
                                 }
                                 for (int i = 0; i < m_openLevers.GetLength(0); i++)
                                 {
                                     for (int j = 0; j < m_openLevers.GetLength(1); j++)
                                     {
                                         writer.WriteLine(m_openLevers[i, j]);
                                     }
                                 }
                             }
                         }
                    );



                    // The live slot is replaced by the -1 marker, so a later LoadData of it
                    // returns true.
                    DeleteSave(Global.SaveGameID);     // Delete current save

                }
            }
            catch
            {
                Global.ScreenManager.ReturnToStart();
            }
        }

        /// <summary>
        /// Writes the closed save in the untagged layout, one value per line and including the
        /// difficulty; slot numbering and the deletion of the current slot follow CloseSave.
        /// </summary>
        public void CloseSaveOLD(string _swordName)
        {
            int saveNum = 0;
            for (int i = 0; i < 30; i++)
            {
                try
                {
                    if (Global.SaveDevice.IsReady)
                    {
                        if (Global.SaveDevice.FileExists(Global.containerName, Global.fileName_closedSave + (i + 1).ToString()))
                        {
                            saveNum++;
                        }
                    }
                }
                catch
                {
                    Global.ScreenManager.ReturnToStart();
                }
            }
            try
            {
                if (Global.SaveDevice.IsReady && Global.QuestManager.GameProg >= GameProgress.END_GAME && Global.SaveDevice.IsReady)
                {
                    // Taken now: DeleteSave below clears TimePlayed before the write may run.
                    DateTime timePlayed = Global.TimePlayed + (DateTime.Now - Global.StartPlayed);
                    Global.SaveDevice.SaveAsync(
                        // The container for the file
                        Global.containerName,
                        // The path and filename of the file.
                        Global.fileName_closedSave + (saveNum + 1).ToString(),
                        // The action performed on the stream.
                         delegate(Stream stream)
                         {
                             // Write data to the stream,
                             using (StreamWriter writer = new StreamWriter(stream))
                             {
                                 writer.WriteLine(_swordName);
                                 writer.WriteLine(DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                 writer.WriteLine(timePlayed.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                 writer.WriteLine((int)GameProg);
                                 writer.WriteLine(Difficulty);
                                 writer.WriteLine(LifeNecro);
                                 writer.WriteLine(LifeCastle);
                                 writer.WriteLine(LifeMine);
                                 writer.WriteLine(ComboPopupPassedNuke);
                                 writer.WriteLine(ComboPopupPassedSolar);
                                 writer.WriteLine(ComboPopupPassedSoul);
                                 writer.WriteLine(ComboPopupPassedGhost);
                                 writer.WriteLine(Global.QuestManager.Bounty);
                                 int x = (int)Global.QuestManager.TrackedQuestID.X;
                                 int y = (int)Global.QuestManager.TrackedQuestID.Y;
                                 writer.WriteLine(x);
                                 writer.WriteLine(y);
                                 int QuestLevel = 0;
                                 Quest tempQ;
                                 for (int i = 0; i < 9; i++)
                                 {
                                     QuestLevel = Global.QuestManager.GetQuestLineLevel(i);
                                     writer.WriteLine(QuestLevel);

                                     if (QuestLevel > 4)
                                     {
                                         tempQ = Global.QuestManager.GetQuest(i, QuestLevel - 1);
                                     }
                                     else
                                     {
                                         tempQ = Global.QuestManager.GetQuest(i, QuestLevel);
                                     }
                                     for (int j = 0; j < 3; j++)
                                     {
                                         if (tempQ.Objectives.Length > j)
                                         {
                                             writer.WriteLine(tempQ.Objectives[j].Completed);
                                         }
                                         else
                                         {
                                             writer.WriteLine(false);
                                         }
                                     }
                                 }
                                 for (int i = 0; i < m_openLevers.GetLength(0); i++)
                                 {
                                     for (int j = 0; j < m_openLevers.GetLength(1); j++)
                                     {
                                         writer.WriteLine(m_openLevers[i, j]);
                                     }
                                 }
                             }
                         }
                    );



                    DeleteSave(Global.SaveGameID);     // Delete current save

                }
            }
            catch
            {
                Global.ScreenManager.ReturnToStart();
            }
        }

        /// <summary>
        /// Blanks a save slot instead of removing the file: its content becomes a single -1 line,
        /// which LoadData reads as empty.
        /// </summary>
        public void DeleteSave(int _id)
        {
            try
            {
                if (Global.SaveDevice.IsReady)
                {
                    Global.SaveDevice.SaveAsync(
                        // The container for the file
                        Global.containerName,
                        // The path and filename of the file.
                        Global.fileName_save + _id.ToString(),
                        // The action performed on the stream.
                         delegate(Stream stream)
                         {
                             // Write data to the stream,
                             using (StreamWriter writer = new StreamWriter(stream))
                             {
                                 writer.WriteLine("-1");
                             }
                         }
                    );

                    // Clears the accumulated play time to DateTime.MinValue.
                    Global.TimePlayed = DateTime.MinValue;
                }
            }
            catch
            {
                Global.ScreenManager.ReturnToStart();
            }
        }

        /// <summary>
        /// Writes the option settings to their own file: language id, music and sound volume in
        /// invariant culture, the music popup and avatar flags, the gold manticore flag, then one
        /// int per key binding. Unlike the game saves, it has no try/catch, so a failure propagates
        /// to the caller.
        /// </summary>
        public void SaveOptions()
        {
            if (Global.SaveDevice.IsReady)
            {
                Global.SaveDevice.SaveAsync(
                    // The container for the file
                    Global.containerName,
                    // The path and filename of the file.
                    Global.fileName_options,
                    // The action performed on the stream.
                     delegate(Stream stream)
                     {
                         // Write data to the stream,
                         using (StreamWriter writer = new StreamWriter(stream))
                         {
                             writer.WriteLine(LanguageXML.LanguageID);
                             writer.WriteLine(Global.MusicVolume.ToString(System.Globalization.CultureInfo.InvariantCulture));
                             writer.WriteLine(Global.SoundVolume.ToString(System.Globalization.CultureInfo.InvariantCulture));
                             writer.WriteLine(Global.MusicPopupOn);
                             writer.WriteLine(Global.AvatarMode);
                             writer.WriteLine(Global.QuestManager.DefeatedGoldManticore);
                             for (int i = 0; i < Global.ScreenManager.input.KeyControls.Length; i++)
                             {
                                 writer.WriteLine((int)Global.ScreenManager.input.KeyControls[i]);
                             }
                         }
                     }
                );
            }
        }

        /// <summary>
        /// Reads a save through LoadData, so it replaces this manager's state with that file's, and
        /// reports the sword name, the nine line levels and the difficulty; LoadData's empty result
        /// is not passed on.
        /// </summary>
        public int[] ProcessPowerLevels(string _filename, out string _swordName, out int _difficulty)
        {
            int[] powerLevels = new int[9];

            LoadData(_filename);

            _swordName = SwordName;

            for (int i = 0; i < powerLevels.Length; i++)
            {
                // Levels come from the state that was just loaded.
                powerLevels[i] = GetQuestLineLevel(i);
            }

            _difficulty = Difficulty;
            return powerLevels;
        }

        public int[,] GetPowerLevels()
        {
            int[,] powerLevels = new int[3, 3];
            for (int i = 0; i < powerLevels.GetLength(0); i++)
            {
                for (int j = 0; j < powerLevels.GetLength(1); j++)
                {
                    // GetLength(0) serves as the row width, which works because the grid is
                    // square.
                    powerLevels[i, j] = GetQuestLineLevel(i * powerLevels.GetLength(0) + j);
                }
            }

            return powerLevels;
        }

        /// <summary>
        /// Sums GetQuestLineLevel over all nine lines; with every quest confirmed this is 9 ×
        /// Global.maxLevel.
        /// </summary>
        public void CalculateProgression()
        {
            TotalProgress = 0;
            for (int i = 0; i < m_quests.GetLength(0); i++)
            {
                TotalProgress += GetQuestLineLevel(i);
            }
        }

        public bool IsLeverOpen(int _level, int _id)
        {
            // _level selects one of the three rows (0–2) and _id one of 25 levers; other values
            // throw.
            return m_openLevers[_level, _id];
        }

        public void OpenLever(int _level, int _id)
        {
            m_openLevers[_level, _id] = true;
        }


        /// <summary>
        /// Parses one tagged line for step _step, which equals the SaveTags index, and returns
        /// whether the line held that tag.
        /// </summary>
        public bool LoadStep(int _step, string _stream)
        {
            bool read = false;
            // Step 0 uses a plain if, so after it the else-if chain runs but matches nothing.
            if (_step == 0)
            {
                read = LoadString(SaveTags[0], _stream, out SwordName);
            }
            // LastPlayed is never parsed. Step 1 reports a match for any line, so exactly one line
            // is always consumed there.
            if (_step == 1)
            {
                read = true;
            }
            else if (_step == 2)
            {
                string temp;
                read = LoadString(SaveTags[2], _stream, out temp);
                // A missing TimePlayed tag leaves Global.TimePlayed as it was.
                if (temp != "")
                {
                    Global.TimePlayed = DateTime.Parse(temp, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            else if (_step == 3)
            {
                int tempProg;
                read = LoadInt(SaveTags[3], _stream, out tempProg);
                // A missing tag gives 0, which casts to BEFORE_COMMANDER.
                GameProg = (QuestManager.GameProgress)tempProg;
            }
            else if (_step == 4)
            {
                read = LoadInt(SaveTags[4], _stream, out Difficulty);
            }
            else if (_step == 5)
            {
                read = LoadBool(SaveTags[5], _stream, out LifeNecro);
            }
            else if (_step == 6)
            {
                read = LoadBool(SaveTags[6], _stream, out LifeCastle);
            }
            else if (_step == 7)
            {
                read = LoadBool(SaveTags[7], _stream, out LifeMine);
            }
            else if (_step == 8)
            {
                read = LoadBool(SaveTags[8], _stream, out ComboPopupPassedNuke);
            }
            else if (_step == 9)
            {
                read = LoadBool(SaveTags[9], _stream, out ComboPopupPassedSolar);
            }
            else if (_step == 10)
            {
                read = LoadBool(SaveTags[10], _stream, out ComboPopupPassedSoul);
            }
            else if (_step == 11)
            {
                read = LoadBool(SaveTags[11], _stream, out ComboPopupPassedGhost);
            }
            else if (_step == 12)
            {
                // Writes the field directly, bypassing the Bounty property and UpdateBounty.
                read = LoadInt(SaveTags[12], _stream, out m_bounty);
            }
            else if (_step == 13)
            {
                int tempID;
                read = LoadInt(SaveTags[13], _stream, out tempID);
                // Step 13 sets X and zeroes Y; step 14 then keeps X and fills in Y, so the two
                // must run in this order.
                TrackedQuestID = new Vector2(tempID, 0);
            }
            else if (_step == 14)
            {
                int tempID;
                read = LoadInt(SaveTags[14], _stream, out tempID);
                TrackedQuestID = new Vector2(TrackedQuestID.X, tempID);
            }
            return read;
        }

        /// <summary>
        /// Matches by Contains, and the value is the text between the first and second '=':
        /// Bounty=250 gives 250. A missing tag gives 0 and false. Text that is not an integer makes
        /// int.Parse throw, which ends the load in LoadData's catch.
        /// </summary>
        public bool LoadInt(string _name, string _stream, out int _val)
        {
            if (_stream.Contains(_name))
            {
                _val = int.Parse(_stream.Split('=')[1]);
                return true;
            }
            else
            {
                _val = 0;
                return false;
            }
        }

        /// <summary>
        /// Same rule for booleans: True or False after '=' is parsed, and a missing tag gives
        /// false.
        /// </summary>
        public bool LoadBool(string _name, string _stream, out bool _val)
        {
            if (_stream.Contains(_name))
            {
                _val = bool.Parse(_stream.Split('=')[1]);
                return true;
            }
            else
            {
                _val = false;
                return false;
            }
        }

        /// <summary>
        /// Returns the raw text after the first '=', up to any second one; SwordName= gives an
        /// empty string.
        /// </summary>
        public bool LoadString(string _name, string _stream, out string _val)
        {
            if (_stream.Contains(_name))
            {
                _val = _stream.Split('=')[1];
                return true;
            }
            else
            {
                _val = "";
                return false;
            }
        }
    }
}
