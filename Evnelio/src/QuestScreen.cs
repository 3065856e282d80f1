/*
 * Shows the quest board for one of three NPCs, where each NPC offers three powers backed by quest
 * lines, and lets the player turn in finished quests or choose one quest to track. LoadContent
 * builds a list of display items whose positions in m_menuItems must match the Items enum, plus a
 * one-column, three-row grid of power buttons. Moving the selection by key or mouse calls
 * PowerChanged, which rewrites the stats, description and title for that row and stores its quest
 * text. Pressing a button runs NewQuestSelected, which either confirms a finished quest or chains
 * message boxes through NewQuestConfirmed, QuestInfo and NewQuestTracked until TrackNewQuest
 * writes the tracked quest into the global QuestManager. Several branches also move
 * QuestManager.GameProg between its tutorial and end-game stages.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Evnelio.Quests;


namespace Evnelio
{
    class QuestScreen : MenuScreen
    {
        /// <summary>
        /// Indexes into m_menuItems, read back everywhere as (int)Items.X. LoadContent appends one
        /// item for each member from WINDOW to DOTS, in exactly this order, so reordering either
        /// side breaks every lookup.
        /// </summary>
        protected enum Items
        {
            WINDOW,
            NPC_NAME,
            CURRENT,
            ACTIVE,
            PORTRAIT,
            POWER_STATS,
            POWER_DESC,
            QUEST_DESC,
            NPC_FLAVOR,
            ACTIVE_CURSOR,
            COMPLETE_CURSOR1,
            COMPLETE_CURSOR2,
            COMPLETE_CURSOR3,
            DOTS,
            CURRENT_QUEST_DOT,
            END
        }

        /// <summary>
        /// The value times three is the first of this NPC's quest lines (0, 3 or 6); PowerChanged
        /// also uses it as a nine-string offset into the power texts.
        /// </summary>
        public enum NPC
        {
            BLACKSMITH = 0,
            CHEMIST,
            MAGE
        }

        protected NPC m_currentNPC;

        protected int m_selectedOnScreen;
        /// <summary>
        /// Row shift used by NewPositions; a row whose shifted slot falls outside 0..5 is moved off
        /// screen.
        /// </summary>
        protected int m_selectedOffset;
        /// <summary>
        /// Level of the selected power's quest line, refreshed by PowerChanged. Level 5 is handled
        /// as a finished line with no further quest.
        /// </summary>
        protected int m_questLevel;

        /// <summary>
        /// Per row, whether the line has a completed quest to turn in or has reached level 5;
        /// filled by InitCompletion.
        /// </summary>
        protected bool[] m_isCompleted = new bool[3];
        /// <summary>
        /// Row (0-2) of the tracked power on this screen, or -1 when nothing tracked belongs to
        /// this NPC.
        /// </summary>
        protected int m_trackedID = -1;

        /// <summary>
        /// Per row, the (quest line, level) flagged in m_isCompleted. A Y above 4 marks a finished
        /// line: no marker is drawn and pressing the row only shows a message.
        /// </summary>
        protected Vector2[] m_completedQuestID = new Vector2[3];

        /// <summary>
        /// Quest text of the selected row, set by PowerChanged and shown by QuestInfo.
        /// </summary>
        protected string m_questDescription = "";

        /// <summary>
        /// The empty title is replaced by the selected power's name in PowerChanged.
        /// </summary>
        public QuestScreen(NPC _npc) : base("")
        {
            m_currentNPC = _npc;

            for (int i = 0; i < m_isCompleted.Length; i++)
            {
                m_isCompleted[i] = false;
                // (-1,-1) means no completed quest is recorded for this row.
                m_completedQuestID[i] = new Vector2(-1, -1);
            }

            this.m_hasBackButton = true;
           
        }
        /// <summary>
        /// Most items get throwaway startY/startX values in their constructor and are then placed
        /// with NewPosition at fractions of the viewport, so the layout scales with resolution.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            if (!Global.QuestManager.DefeatedGoldManticore)
            {
                m_bgTexture = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/MenuBackground720p");
            }
            else
            {
                m_bgTexture = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/StartScreenManticore");
            }

            int startX;
            int startY;
            


            int tH = ScreenManager.GraphicsDevice.Viewport.Height;
            int tW = ScreenManager.GraphicsDevice.Viewport.Width;

            startY = (int)(tH * 0.159f);
            startX = (int)(tW * 0.095f);

            // Text scale is relative to a 1920-pixel-wide screen: at 1280 wide it is 1280 / 1920 *
            // 0.6 = 0.4.
            float fontSize = tW;
            fontSize /= 1920f;
            Color textColor;
            textColor = new Color(255, 211, 0);
            fontSize *= 0.6f;

            // This texture becomes the WINDOW item drawn behind the rest of the board.
            Texture2D TitleTexture = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/BaseQuestGiver");
            startY = (int)(tH * 0.8f);
            startX = (int)(tW * 0.8f);
            MenuItem Title = new MenuItem(@"", TitleTexture, startY, startX, fontSize, Color.White);

            
            startY = (int)(tH* 0.023f);
            startX = (int)(tW * 0.225f);

            MenuItem wandering = new MenuItem(LanguageXML.Strings[96], null, startY, startX, fontSize, textColor);
            MenuItem apprentice = new MenuItem(LanguageXML.Strings[97], null, startY, startX, fontSize, textColor);
            wandering.TextCentered = false;
            apprentice.TextCentered = false;
            
            // Swaps the 0.6 factor for 0.7 so the NPC name is drawn larger (about 0.467 at 1280
            // wide); the two lines after it restore 0.6.
            fontSize /= 0.6f;
            fontSize *= 0.7f;
            
            MenuItem TextName = new MenuItem(LanguageXML.Strings[101], null, startY, startX, fontSize, textColor);
            fontSize /= 0.7f;
            fontSize *= 0.6f;

            Title.NewPosition(new Vector2(tW * 0.102f, tH * 0.102f));
            TextName.NewPosition(new Vector2(tW * 0.196f, tH * 0.138f));

            wandering.NewPosition(new Vector2(tW * 0.43f, tH * 0.833f));
            apprentice.NewPosition(new Vector2(tW * 0.627f, tH * 0.833f));
            // These four additions fill WINDOW, NPC_NAME, CURRENT and ACTIVE, in that order.
            m_menuItems.Add(Title);
            m_menuItems.Add(TextName);
            m_menuItems.Add(wandering);
            m_menuItems.Add(apprentice);

            // Texture paths of the three power icons, chosen per NPC and used as the button
            // images.
            string [] powers = { "", "", "" };
            

            // Inclusive range of string indexes for this NPC's flavor line; one is picked at
            // random further down.
            int startQ = 0;
            int endQ = 0;

            // Each branch sets the name, portrait, icons and flavor range; the portrait added here
            // fills the PORTRAIT slot. The mage portrait sits higher than the other two.
            if (m_currentNPC == NPC.BLACKSMITH)
            {
                m_menuItems[(int)Items.NPC_NAME].NewText(LanguageXML.Strings[74]);
                startY = (int)(tH * 0.489f);
                startX = (int)(tW * 0.2f);
                Texture2D PortraitTexture = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/portraitSmith");
                MenuItem Portrait = new MenuItem(@"", PortraitTexture, startY, startX, fontSize, Color.White);
                Portrait.NewPosition(new Vector2(tW * 0.672f, tH * 0.207f));
                m_menuItems.Add(Portrait);
                powers[0] = "Textures/Menus/IconRefine";
                powers[1] = "Textures/Menus/IconStrengthen";
                powers[2] = "Textures/Menus/IconSharpen";
                startQ = 150;
                endQ = 157;
                // -Vector2.One is the "nothing tracked" value. The tracked quest's PowerNum is
                // taken as this screen's row only when that quest belongs to this NPC.
                if (Global.QuestManager.TrackedQuestID != -Vector2.One && Global.QuestManager.TrackedQuest.NPC == (int)NPC.BLACKSMITH)
                {
                    m_trackedID = TrackedQuestInNPC();
                }
               
            }
            else if (m_currentNPC == NPC.CHEMIST)
            {
                m_menuItems[(int)Items.NPC_NAME].NewText(LanguageXML.Strings[73]);
                startY = (int)(tH * 0.489f);
                startX = (int)(tW * 0.2f);
                Texture2D PortraitTexture = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/portraitChemist");
                MenuItem Portrait = new MenuItem(@"", PortraitTexture, startY, startX, fontSize, Color.White);
                Portrait.NewPosition(new Vector2(tW * 0.672f, tH * 0.207f));
                m_menuItems.Add(Portrait);
                powers[0] = "Textures/Menus/IconPoison";
                powers[1] = "Textures/Menus/IconDemonBlood";
                powers[2] = "Textures/Menus/IconSundust";
                startQ = 158;
                endQ = 165;
                if (Global.QuestManager.TrackedQuestID != -Vector2.One && Global.QuestManager.TrackedQuest.NPC == (int)NPC.CHEMIST)
                {
                    m_trackedID = TrackedQuestInNPC();
                }
            }
            else if (m_currentNPC == NPC.MAGE)
            {
                m_menuItems[(int)Items.NPC_NAME].NewText(LanguageXML.Strings[75]);
                startY = (int)(tH * 0.745f);
                startX = (int)(tW * 0.2f);
                Texture2D PortraitTexture = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/portraitMage");
                MenuItem Portrait = new MenuItem(@"", PortraitTexture, startY, startX, fontSize, Color.White);
                Portrait.NewPosition(new Vector2(tW * 0.672f, tH * 0.077f));
                m_menuItems.Add(Portrait);
                powers[0] = "Textures/Menus/IconFire";
                powers[1] = "Textures/Menus/IconTime";
                powers[2] = "Textures/Menus/IconShadow";
                startQ = 166;
                endQ = 173;
                if (Global.QuestManager.TrackedQuestID != -Vector2.One && Global.QuestManager.TrackedQuest.NPC == (int)NPC.MAGE)
                {
                    m_trackedID = TrackedQuestInNPC();
                }
            }

            // Must run after m_currentNPC is set and before the completion markers are placed,
            // since those read m_isCompleted.
            InitCompletion();
            m_titlePosition = new Vector2(tW * 0.58f, tH * 0.153f);
            // Half the measured size centres the title on m_titlePosition; the title is still
            // empty here and is measured again in PowerChanged.
            m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle)/2.0f;
            m_titleColor = new Color(255, 211, 0);
            // fontSize carries the 0.6 factor here, so the title is drawn at about 0.857 of the
            // base scale.
            m_titleScale = fontSize/0.7f;

            startY = (int)(tH * 0.159f);
            startX = (int)(tW * 0.095f);

            Texture2D BlueSelector = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/BlueSelector");
            // One column by three rows; the row is read from m_selectedEntry.Y throughout the
            // screen.
            m_menuEntries = new MenuEntry[1,3];
            for (int i = 0; i < m_menuEntries.GetLength(1); i++)
            {
                m_menuEntries[0,i] = new MenuButton("", this.ScreenManager.Game.Content.Load<Texture2D>(powers[i]), BlueSelector, startY, startX, fontSize, textColor);
                // All three buttons share one handler, which reads the row from m_selectedEntry
                // rather than from the sender.
                m_menuEntries[0,i].Selected += NewQuestSelected;
                // Rows start at 28.5% of the screen height and sit 19.1% apart.
                m_menuEntries[0,i].NewPosition(new Vector2(tW * 0.136f, tH * 0.285f + tH * 0.191f * i));
            }

            fontSize /= 0.6f;
            fontSize *= 0.66f;

            startY = (int)(tH * 0.023f);
            startX = (int)(tW * 0.225f);

            // These three additions fill POWER_STATS, POWER_DESC and QUEST_DESC; PowerChanged
            // overwrites the first two texts.
            m_menuItems.Add(new MenuItem("Level 1: Stats\nNext: Stats", null, startY, startX, fontSize, Color.Black));
            m_menuItems[(int)Items.POWER_STATS].NewPosition(new Vector2(tW * 0.338f, tH * 0.230f));
            m_menuItems[(int)Items.POWER_STATS].TextCentered = false;
            m_menuItems[(int)Items.POWER_STATS].Bold = true;
            m_menuItems.Add(new MenuItem("Power Description", null, startY, startX, fontSize, Color.Black));
            m_menuItems[(int)Items.POWER_DESC].NewPosition(new Vector2(tW * 0.338f, tH * 0.330f));
            m_menuItems[(int)Items.POWER_DESC].TextCentered = false;
            m_menuItems[(int)Items.POWER_DESC].Bold = true;
            m_menuItems.Add(new MenuItem("", null, startY, startX, fontSize, Color.Black));
            m_menuItems[(int)Items.QUEST_DESC].NewPosition(new Vector2(tW * 0.338f, tH * 0.452f));
            m_menuItems[(int)Items.QUEST_DESC].TextCentered = false;
            m_menuItems[(int)Items.QUEST_DESC].Italic = true;

            // On low resolution the three text blocks move slightly left and the portrait shifts
            // right by 5% of the width.
            if (Global.IsLowRez)
            {
                m_menuItems[(int)Items.POWER_STATS].NewPosition(new Vector2(tW * 0.325f, tH * 0.230f));
                
                m_menuItems[(int)Items.POWER_DESC].NewPosition(new Vector2(tW * 0.325f, tH * 0.330f));
                
                m_menuItems[(int)Items.QUEST_DESC].NewPosition(new Vector2(tW * 0.325f, tH * 0.452f));
                
                m_menuItems[(int)Items.PORTRAIT].NewPosition(m_menuItems[(int)Items.PORTRAIT].Position + new Vector2(tW * 0.05f, 0));
            }




            // Rand.Next(n) returns 0 to n - 1, so for 150..157 it adds 0 to 7 and every index of
            // the inclusive range can come up.
            startQ += Global.Rand.Next((endQ + 1) - startQ);


            fontSize /= 0.66f;
            fontSize *= 0.6f;

            

            // Becomes NPC_FLAVOR, drawn at 90% of the normal text scale.
            m_menuItems.Add(new MenuItem(LanguageXML.Strings[startQ], null, startY, startX, fontSize*0.9f, textColor));
            m_menuItems[(int)Items.NPC_FLAVOR].NewPosition(new Vector2(tW * 0.595f, tH * 0.705f));

            Texture2D GreenSelector = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/GreenSelector");
            startY = (int)(tH * 0.159f);
            startX = (int)(tW * 0.095f);
            MenuItem CurrentCursor = new MenuItem("", GreenSelector, startY, startX, fontSize, Color.White);
            // The green cursor marks the tracked row. With nothing tracked here it is parked far
            // off screen instead of being left out, which keeps the item indexes stable.
            if (m_trackedID != -1)
            {
                CurrentCursor.NewPosition(m_menuEntries[0, m_trackedID].Position);
            }
            else
            {
                CurrentCursor.NewPosition(new Vector2(-1000, -1000));
            }

            // Drawn after the buttons so it appears on top of them.
            CurrentCursor.DrawAfterEntries = true;
            m_menuItems.Add(CurrentCursor);


            Texture2D QuestComplete = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/QuestComplete");
            startY = (int)((tH * 0.2f)*0.75f);
            startX = (int)((tW * 0.054f)*0.75f);
            // Adds COMPLETE_CURSOR1 to COMPLETE_CURSOR3 in row order, so row i's marker is found
            // at COMPLETE_CURSOR1 + i.
            for (int i = 0; i < m_menuEntries.GetLength(1); i++)
            {
                MenuItem currentQ = new MenuItem(@"", QuestComplete, startY, startX, fontSize, Color.White);
                currentQ.DrawAfterEntries = true;
                // A marker shows only for a completed quest waiting to be turned in; level-5 lines
                // are flagged but keep their marker off screen.
                if (m_isCompleted[i] && m_completedQuestID[i].Y <= 4)
                {
                    currentQ.NewPosition(m_menuEntries[0, i].Position + new Vector2(tW * -0.025f, tH * 0.000f));
                }
                else
                {
                    currentQ.NewPosition(new Vector2(-100, -100));
                }
                m_menuItems.Add(currentQ);
            }

            startY = (int)((tH * 0.077f));
            startX = (int)((tW * 0.043f));
            Texture2D GreenDot = ScreenManager.Game.Content.Load<Texture2D>(@"Textures/Menus/GreenDot");
            // Becomes DOTS; PowerChanged sets its DotAmount to the selected line's level.
            m_menuItems.Add(new MenuDot("", GreenDot, startY, startX, fontSize, Color.White, tH*-0.05f));
            m_menuItems[(int)Items.DOTS].NewPosition(new Vector2(tW * 0.237f, tH * 0.614f));

            // Fills the stats, description, title and quest text for the initially selected row.
            PowerChanged((int)m_selectedEntry.Y);
        }

        /// <summary>
        /// Opens a tutorial message box on top of this screen while the game is at the AFTER_KILLS
        /// stage.
        /// </summary>
        protected override void LateInit()
        {
            base.LateInit();
            if (Global.QuestManager.GameProg == QuestManager.GameProgress.AFTER_KILLS)
            {
                MessageBoxScreen screen = new MessageBoxScreen(LanguageXML.Strings[135], false, 2, "Textures/Menus/MessageBoxImages/tutorial5");
               
                ScreenManager.AddScreen(screen, this.ControllingPlayer);
            }
        }

        /// <summary>
        /// Up and down wrap across the three rows: up from row 0 lands on row 2, down from row 2
        /// lands on row 0. Every move refreshes the details through PowerChanged.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input.IsMenuUp(ControllingPlayer) && m_menuEntries != null)
            {
                m_selectedEntry.Y--;
                ScreenManager.Navigated();
                if (m_selectedEntry.Y < 0)
                {
                    m_selectedEntry.Y = m_menuEntries.GetLength(1) - 1;
                }
               
                PowerChanged((int)m_selectedEntry.Y);
            }
            if (input.IsMenuDown(ControllingPlayer) && m_menuEntries != null)
            {
                m_selectedEntry.Y++;
                ScreenManager.Navigated();
                if (m_selectedEntry.Y >= m_menuEntries.GetLength(1))
                {
                    m_selectedEntry.Y = 0;
                }

               
                PowerChanged((int)m_selectedEntry.Y);
            }

            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                   // A left mouse click selects only while the pointer hovers an entry; other
                   // select inputs always go through.
                   if (!input.IsMouseButtonClicked(MouseButtons.LEFT_BUTTON) || this.m_mouseHovering)
                   { OnSelectEntry((int)m_selectedEntry.X,(int)m_selectedEntry.Y, playerIndex); }
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
            BackButtonDetect();
        }
        /// <summary>
        /// Quest state is saved before the base cancel handling runs, and VilQuestUpdate is set on
        /// the QuestManager afterwards.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Global.QuestManager.SaveContent();
            base.OnCancel(playerIndex);
            Global.QuestManager.VilQuestUpdate = true;
        }

        /// <summary>
        /// Lays rows out as a scrolling list 7.1% of the height apart, shifted by m_selectedOffset.
        /// Example: an offset of -1 puts row 0 in slot -1, so it is pushed 1000 pixels above; any
        /// slot above 5 is pushed 1000 pixels below.
        /// </summary>
        protected void NewPositions()
        {
            int tH = ScreenManager.GraphicsDevice.Viewport.Height; 
            int tW = this.ScreenManager.GraphicsDevice.Viewport.Width;
            for (int i = 0; i < m_menuEntries.GetLength(1); i++)
            {
                Vector2 intPos = new Vector2(tW * 0.122f, tH * 0.354f + tH * 0.071f * (i + m_selectedOffset));

                    if (i + m_selectedOffset < 0)
                    {
                        intPos.Y -= 1000;
                    }
                    else if (i + m_selectedOffset > 5)
                    {
                        intPos.Y += 1000;
                    }
                m_menuEntries[0, i].NewPosition(intPos);
            }
        }

        /// <summary>
        /// PowerNum is used as this screen's row index; the callers in LoadContent first check that
        /// the tracked quest belongs to this NPC.
        /// </summary>
        protected int TrackedQuestInNPC()
        {
            return Global.QuestManager.TrackedQuest.PowerNum;
        }
        /// <summary>
        /// For each of this NPC's lines, reads the current level and flags the row when the quest
        /// at that level is completed or the line has reached 5. Testing level 5 first means
        /// GetQuest is never asked for a level-5 quest. Rows matching neither keep the constructor
        /// values.
        /// </summary>
        protected void InitCompletion()
        {
            // Blacksmith lines are 0-2, chemist 3-5 and mage 6-8.
            int startQNum = (int)m_currentNPC * 3;
            int questLevel = 0;
            for (int i = 0; i < m_isCompleted.Length; i++)
            {
                questLevel = Global.QuestManager.GetQuestLineLevel(startQNum + i);
                if ((questLevel != 5) && Global.QuestManager.GetQuest((startQNum + i), questLevel).Completed)
                {
                    m_isCompleted[i] = true;
                    m_completedQuestID[i] = new Vector2(startQNum + i, questLevel);
                }
                else if (questLevel == 5)
                {
                    m_isCompleted[i] = true;
                    m_completedQuestID[i] = new Vector2(startQNum + i, questLevel);
                }
            }
        }
        /// <summary>
        /// Each power has three consecutive strings from index 101: name, description and
        /// newline-separated stats per level, with nine strings per NPC. Example: chemist row 1
        /// gives 101 + 3 + 9 = 113, so the name is 113, the description 114, the stats 115, and the
        /// quest line is 1 + 3 = 4.
        /// </summary>
        protected void PowerChanged(int _id)
        {
            int startQint = (101 + _id * 3);
            int qId = _id;
            if (m_currentNPC == NPC.CHEMIST)
            {
                startQint += 9;
                qId += 3;
            }
            else if (m_currentNPC == NPC.MAGE)
            {
                startQint += 18;
                qId += 6;
            }
            m_questLevel = Global.QuestManager.GetQuestLineLevel(qId);

            // Below level 5 the stats string must hold entries up to index level + 1; at level 5
            // it must hold index 5.
            string[] powerInfo = LanguageXML.Strings[startQint+2].Split("\n".ToCharArray());

            // Below level 5 the panel shows current and next stats and the quest text comes from
            // the quest at this level; at level 5 only the current stats show and a fixed string
            // replaces the quest text.
            if (m_questLevel <= 4)
            {
                m_menuItems[(int)Items.POWER_STATS].NewText(LanguageXML.Strings[81] + m_questLevel + ": " + powerInfo[m_questLevel] + "\n" + LanguageXML.Strings[82] + ": " + powerInfo[m_questLevel + 1]);
                m_menuTitle = LanguageXML.Strings[startQint];
                m_menuItems[(int)Items.POWER_DESC].NewText(LanguageXML.Strings[startQint + 1]);
                m_questDescription = Global.QuestManager.GetQuest(qId, m_questLevel).Text;
            }
            else
            {
                m_menuItems[(int)Items.POWER_STATS].NewText(LanguageXML.Strings[81] + m_questLevel + ": " + powerInfo[m_questLevel] );
                m_menuTitle = LanguageXML.Strings[startQint];
                m_menuItems[(int)Items.POWER_DESC].NewText(LanguageXML.Strings[startQint + 1]);
                m_questDescription = LanguageXML.Strings[83];
            }

            // Measured again because the title may have changed and is drawn centred.
            m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle) / 2.0f;

            ((MenuDot)m_menuItems[(int)Items.DOTS]).DotAmount = m_questLevel;   
        }

        protected void NewQuestSelected(object sender, PlayerIndexEventArgs e)
        {
            // A flagged row either turns in its completed quest (level 4 or lower) or, for a
            // finished line, only shows a message.
            if (m_isCompleted[(int)m_selectedEntry.Y])
            {
                if (m_completedQuestID[(int)m_selectedEntry.Y].Y <= 4)
                {
                    // Confirms the quest recorded by InitCompletion; the row's marker is then
                    // hidden and PowerChanged re-reads the line's level.
                    Global.QuestManager.GetQuest(m_completedQuestID[(int)m_selectedEntry.Y]).Confirm();
                    if (Global.QuestManager.TrackedQuestID.X == 0)
                    {
                        Global.QuestManager.Bounty = 0;
                    }
                    if (Global.QuestManager.TotalProgress == 1)
                    {
                        Global.QuestManager.SecondQuestUpdate = true;
                    }
                    m_menuItems[(int)Items.COMPLETE_CURSOR1 + (int)m_selectedEntry.Y].NewPosition(new Vector2(-100, -100));
                    PowerChanged((int)m_selectedEntry.Y);
                    // Turning in the tracked quest also ends tracking: the green cursor is parked,
                    // the global ID becomes (-1,-1) and this row's flag is cleared. Other rows
                    // keep their flag and recorded ID.
                    if (m_selectedEntry.Y == m_trackedID)
                    {
                        m_menuItems[(int)Items.ACTIVE_CURSOR].NewPosition(new Vector2(-1000, -1000));
                        Global.QuestManager.TrackedQuestID = new Vector2(-1, -1);
                        m_isCompleted[(int)m_selectedEntry.Y] = false;
                    }
                }
                else
                {
                    string message = LanguageXML.Strings[83];

                    MessageBoxScreen screen = new MessageBoxScreen(message, false, 0, "");

                    ScreenManager.AddScreen(screen, this.ControllingPlayer);
                }

                // Recalculated after any press on a flagged row, including the message-only case,
                // and the stage may change as a result.
                Global.QuestManager.CalculateProgression();
                if (Global.QuestManager.GameProg == QuestManager.GameProgress.AFTER_KILLS)
                {
                    Global.QuestManager.GameProg = QuestManager.GameProgress.AFTER_REFINE;
                    string message = LanguageXML.Strings[136];
                    MessageBoxScreen screen = new MessageBoxScreen(message, false, 0, "");
                    ScreenManager.AddScreen(screen, this.ControllingPlayer);
                }
                else if (Global.QuestManager.GameProg == QuestManager.GameProgress.MID_GAME && Global.QuestManager.TotalProgress == 16)
                {
                    // Whether the player accepts or cancels the box, ArenaConfirmed loads the
                    // arena; progress is saved before the box opens.
                    Global.QuestManager.GameProg = QuestManager.GameProgress.END_GAME;
                    string message = LanguageXML.Strings[145];

                    MessageBoxScreen screen = new MessageBoxScreen(message, false, 0, "");

                    screen.Accepted += new EventHandler<PlayerIndexEventArgs>(ArenaConfirmed);
                    screen.Cancelled += new EventHandler<PlayerIndexEventArgs>(ArenaConfirmed);


                    Global.QuestManager.SaveContent();
                    ScreenManager.AddScreen(screen, this.ControllingPlayer);
                }
            }
            else
            {
                // Switching away from a tracked quest still in progress asks first; only Accepted
                // continues, through NewQuestConfirmed.
                if (m_selectedEntry.Y != m_trackedID && Global.QuestManager.TrackedQuestID != -Vector2.One && Global.QuestManager.TrackedQuest.InProgress())
                {
                    
                    string message = LanguageXML.Strings[84];

                    MessageBoxScreen screen = new MessageBoxScreen(message);

                    screen.Accepted += NewQuestConfirmed;
                             

                    ScreenManager.AddScreen(screen, e.PlayerIndex);
                }
                else
                {
                    // At the AFTER_KILLS stage pressing an unflagged row does nothing.
                    if (Global.QuestManager.GameProg != QuestManager.GameProgress.AFTER_KILLS)
                    {
                        Vector2 id = new Vector2((int)m_selectedEntry.Y, m_questLevel);
                        // Set before the player accepts the quest info box.
                        m_trackedID = (int)m_selectedEntry.Y;
                        if (m_currentNPC == NPC.CHEMIST)
                        {
                            id.X += 3;
                        }
                        else if (m_currentNPC == NPC.MAGE)
                        {
                            id.X += 6;
                        }
                        if (m_questLevel == 5)
                        {
                            id = new Vector2(-1, -1);
                        }
                        if (Global.QuestManager.GameProg == QuestManager.GameProgress.AFTER_REFINE)
                        {
                            if (id.X == 0)
                            {
                                string message = LanguageXML.Strings[137];
                                MessageBoxScreen screen = new MessageBoxScreen(message, false, 0, "");
                                ScreenManager.AddScreen(screen, this.ControllingPlayer);
                            }
                            else
                            {
                                QuestInfo();
                            }

                        }
                        else
                        {
                            QuestInfo();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// If the old tracked quest is not completed it is hard reset. Every completion flag and
        /// marker on this screen is then cleared before the new quest's text is shown.
        /// </summary>
        protected void NewQuestConfirmed(object sender, PlayerIndexEventArgs e)
        {

            if (!Global.QuestManager.GetQuest(Global.QuestManager.TrackedQuestID).Completed)
            {
                Global.QuestManager.GetQuest(Global.QuestManager.TrackedQuestID).HardReset();
            }
            for (int i = 0; i < m_isCompleted.Length; i++)
            {
                if (m_isCompleted[i])
                {

                    m_menuItems[(int)(Items.COMPLETE_CURSOR1 + i)].NewPosition(new Vector2(-100, -100));
                    m_isCompleted[i] = false;

                }
            }

            QuestInfo();

        }

        /// <summary>
        /// Shows the text stored by the last PowerChanged call; the tracking itself happens in
        /// NewQuestTracked, and only when the box is accepted.
        /// </summary>
        protected void QuestInfo()
        {
            string message = m_questDescription;

            MessageBoxScreen screen = new MessageBoxScreen(message, true, 0, "");

            screen.Accepted += NewQuestTracked;
            ScreenManager.AddScreen(screen, this.ControllingPlayer);
        }

        /// <summary>
        /// Rebuilds the global ID from the selected row: line is the row plus three per NPC, level
        /// is m_questLevel, or (-1,-1) at level 5. Example: mage row 2 at level 3 gives (8, 3).
        /// </summary>
        protected void NewQuestTracked(object sender, PlayerIndexEventArgs e)
        {
            Vector2 current = new Vector2((int)m_selectedEntry.Y, m_questLevel);
            m_trackedID = (int)m_selectedEntry.Y;
            if (m_currentNPC == NPC.CHEMIST)
            {
                current.X += 3;
            }
            else if (m_currentNPC == NPC.MAGE)
            {
                current.X += 6;
            }
            if (m_questLevel == 5)
            {
                current = new Vector2(-1, -1);
            }
            if (Global.QuestManager.GameProg == QuestManager.GameProgress.AFTER_REFINE)
            {
                if (current.X != 0)
                {
                    Global.QuestManager.GameProg = QuestManager.GameProgress.AFTER_CONCLUSION;
                    string message = LanguageXML.Strings[138];
                    MessageBoxScreen screen = new MessageBoxScreen(message, false, 0, "");
                    ScreenManager.AddScreen(screen, this.ControllingPlayer);
                    TrackNewQuest(current);

                }
            }
            else
            {
                TrackNewQuest(current);
            }

        }

        /// <summary>
        /// Writes the ID to the QuestManager and moves the green cursor onto the selected button;
        /// m_trackedID is set by the callers.
        /// </summary>
        protected void TrackNewQuest(Vector2 _questId)
        {
            Global.QuestManager.TrackedQuestID = _questId;
            m_menuItems[(int)Items.ACTIVE_CURSOR].NewPosition(m_menuEntries[0, (int)m_selectedEntry.Y].Position);
        }
        /// <summary>
        /// Saves again, then hands the arena gameplay level to LoadingScreen.
        /// </summary>
        protected void ArenaConfirmed(object sender, PlayerIndexEventArgs e)
        {
            Global.QuestManager.SaveContent();

            LoadingScreen.Load(this.ScreenManager, true, e.PlayerIndex, new GameplayScreen(GameplayScreen.GameLevel.ARENA));
        }


        /// <summary>
        /// Keeps the details panel in step when the mouse changes the selection.
        /// </summary>
        public override void MouseChangedEntry()
        {
            base.MouseChangedEntry();
            PowerChanged((int)m_selectedEntry.Y);
        }
    }
}
