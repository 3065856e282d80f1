/*
 * A village hub menu that scrolls sideways: six buttons sit across a backdrop twice the viewport's
 * width, left and right input moves the selection with wraparound, and the view eases toward a
 * scroll that centres the chosen button. LoadContent builds the buttons and decorations, adding
 * items in exactly the order the Items enum uses to index m_menuItems. LateInit then applies the
 * quest-progress rules and snaps the scroll. Each Update places every scrolling element at its
 * stored base position minus the current scroll. The shared quest manager's GameProg decides which
 * buttons lead anywhere and which tutorial prompts appear, and per-NPC markers flag completed
 * quests that have not been confirmed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Evnelio
{
    class VillageScreen : MenuScreen
    {
        /// <summary>
        /// Indexes into m_menuItems, and the first six also index m_baseItemPos. The values only
        /// line up because LoadContent adds the items in this order.
        /// </summary>
        protected enum Items
        {
            WINDOW,
            QUEST_COMPLETE_B,
            QUEST_COMPLETE_C,
            QUEST_COMPLETE_M,
            CURSOR_1,
            CURSOR_2,
            VILLAGE_DARK,
            END,
        }


        #region Fields
        /// <summary>
        /// Left scroll limit. Nothing in this class assigns it, so it stays 0.
        /// </summary>
        protected float m_minScroll;
        /// <summary>
        /// Right scroll limit: backdrop width minus viewport width. At a width of 1920 this is 3840
        /// - 1920 = 1920.
        /// </summary>
        protected float m_maxScroll;
        /// <summary>
        /// Target scroll set by ChangeScroll; m_currentScroll eases toward it in Update.
        /// </summary>
        protected float m_wantedScroll;
        protected float m_currentScroll;
        /// <summary>
        /// Unscrolled positions of the stored menu entries in backdrop space, in the same order as
        /// m_menuEntries. Update subtracts the scroll from these.
        /// </summary>
        protected Vector2[] m_baseEntryPos;
        /// <summary>
        /// Unscrolled positions for WINDOW through CURSOR_2. The two cursor slots are rewritten by
        /// ChangeScroll to follow the selected entry.
        /// </summary>
        protected Vector2[] m_baseItemPos;

        protected MenuItem m_villageGlow;
        /// <summary>
        /// Pulses between about 0 and 1 and multiplies the glow's draw alpha; m_villageGlowAlphaUp
        /// holds the current direction.
        /// </summary>
        protected float m_villageGlowAlpha;
        protected bool m_villageGlowAlphaUp = true;

        protected MenuItem m_villageGlow2;
        protected float m_villageGlow2Alpha;
        protected bool m_villageGlow2AlphaUp = true;

        protected BirdFlock m_birdFlock;

        /// <summary>
        /// Time spent waiting, with focus, before the power log opens. It is never reset, so a
        /// later SecondQuestUpdate fires on the first frame it is checked with focus.
        /// </summary>
        protected float m_logTimer;
        #endregion


        #region Initialization
        public VillageScreen()
            : base("")
        {

        }


        public VillageScreen(int _startEntry)
            : base("")
        {
            // Only Y is set; X stays the single row. Y indexes m_baseEntryPos in ChangeScroll,
            // which LateInit calls, so it should be 0 to 5.
            m_selectedEntry.Y = _startEntry;
        }


        public override void LoadContent()
        {
            base.LoadContent();

            int height = ScreenManager.GraphicsDevice.Viewport.Height;
            int width = ScreenManager.GraphicsDevice.Viewport.Width;
            // Tall, narrow hit area shared by every map button.
            int itemHeight = (int)(height * 1.5f);
            int itemWidth = (int)(width * 0.2f);

            Vector2 portalDim = new Vector2(width * 0.413f, height * 0.241f);
            Vector2 wideMapDim = new Vector2(width * 0.74f, height * 0.241f);

            Color col = new Color(255, 211, 0);
            
            // Resolution scale relative to a 1920-wide layout. At 1280 wide it is 0.667, which
            // makes the title scale 0.667 / 0.6 ≈ 1.11.
            float scale = width;
            scale /= 1920f;

            // Placeholder title; ChangeScroll replaces it with the name of the selected entry.
            MenuTitle = LanguageXML.Strings[72];
            m_titlePosition = new Vector2(width * 0.5f, height * 0.1f);
            m_titleColor = new Color(255, 211, 0);
            m_titleScale = scale / 0.6f;

            //PLAY MUSIC
            ((EvnelioGame)ScreenManager.Game).PlaySong(EvnelioGame.Music.VILLAGE);

            #region Menu Items
            Texture2D mapBlank = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Blank");
            Texture2D mapImage1 = null;
            Texture2D mapImage2 = null;

            // Seven buttons are created and each gets its own Selected handler, but only entries 0
            // to 5 are placed and stored in m_menuEntries.
            MenuButton entry0 = new MenuButton("", mapBlank, mapImage1, itemHeight, itemWidth, scale, col);
            MenuButton entry1 = new MenuButton("", mapBlank, mapImage2, itemHeight, itemWidth, scale, col);
            MenuButton entry2 = new MenuButton("", mapBlank, null, itemHeight, itemWidth, scale, col);
            MenuButton entry3 = new MenuButton("", mapBlank, null, itemHeight, itemWidth, scale, col);
            MenuButton entry4 = new MenuButton("", mapBlank, null, itemHeight, itemWidth, scale, col);
            MenuButton entry5 = new MenuButton("", mapBlank, null, itemHeight, itemWidth, scale, col);
            MenuButton entry6 = new MenuButton("", mapBlank, null, itemHeight, itemWidth, scale, col);


            //INIT EVENTS
            entry0.Selected += new EventHandler<PlayerIndexEventArgs>(NecroSelected);
            entry1.Selected += new EventHandler<PlayerIndexEventArgs>(CastleSelected);
            entry2.Selected += new EventHandler<PlayerIndexEventArgs>(MineSelected);
            entry3.Selected += new EventHandler<PlayerIndexEventArgs>(BlacksmithSelected);
            entry4.Selected += new EventHandler<PlayerIndexEventArgs>(ChemistSelected);
            entry5.Selected += new EventHandler<PlayerIndexEventArgs>(MageSelected);
            entry6.Selected += new EventHandler<PlayerIndexEventArgs>(ArenaSelected);

            //INIT POSITION
            entry4.NewPosition(new Vector2(width * 2 * 0.119f, height * 0.806f));
            entry3.NewPosition(new Vector2(width * 2 * 0.331f, height * 0.514f));
            entry5.NewPosition(new Vector2(width * 2 * 0.433f, height * 0.765f));
            entry0.NewPosition(new Vector2(width * 2 * 0.615f, height * 0.658f));
            entry1.NewPosition(new Vector2(width * 2 * 0.768f, height * 0.347f));
            entry2.NewPosition(new Vector2(width * 2 * 0.927f, height * 0.78f));
            
            //Store Menu Entries
            m_menuEntries = new MenuEntry[1, 6];
            m_menuEntries[0, 0] = entry4;
            m_menuEntries[0, 1] = entry3;
            m_menuEntries[0, 2] = entry5;
            m_menuEntries[0, 3] = entry0;
            m_menuEntries[0, 4] = entry1;
            m_menuEntries[0, 5] = entry2;

            // Captured before the half-size shift below, so these hold the points given to
            // NewPosition, not the shifted top-left corners.
            m_baseEntryPos = new Vector2[7];
            m_baseEntryPos[0] = entry4.Position;
            m_baseEntryPos[1] = entry3.Position;
            m_baseEntryPos[2] = entry5.Position;
            m_baseEntryPos[3] = entry0.Position;
            m_baseEntryPos[4] = entry1.Position;
            m_baseEntryPos[5] = entry2.Position;


            //Change origin
            for (int i = 0; i < m_menuEntries.GetLength(1); i++) {
                // Moves each button back by half its rectangle so the given point becomes its
                // centre.
                m_menuEntries[0, i].NewPosition(m_menuEntries[0, i].Position - new Vector2(m_menuEntries[0, i].Rectangle.Width, m_menuEntries[0, i].Rectangle.Height) * 0.5f);
            }

            //Set up paintover
            Texture2D paintover = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/VillagePaintoverSmall");

            // The paintover spans the full backdrop: viewport height and twice its width.
            itemHeight = (int)(height * 1.0f);
            itemWidth = (int)(width * 2.0f);

            MenuItem item1 = new MenuItem("", paintover, itemHeight, itemWidth, scale, Color.White);

            item1.NewPosition(new Vector2(width * 0 , height * 0 ));

            // Must be the first item added so it lands at Items.WINDOW.
            m_menuItems.Add(item1);

            // Both glow layers are drawn separately in Draw and are not added to m_menuItems.
            // Update keeps them on the paintover's position.
            m_villageGlow = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/VillagePaintoverSmallGlow"), itemHeight, itemWidth, scale, col);
            m_villageGlow2 = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/VillagePaintoverSmallGlow2"), itemHeight, itemWidth, scale, col);
            m_villageGlow.NewPosition(new Vector2(width * 0, height * 0));
            m_maxScroll = itemWidth - width;
            
            //Set up indicators
            Texture2D questComplete = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/QuestComplete");
            itemHeight = (int)(height * 0.2f);
            itemWidth = (int)(width * 0.054f);
            
            // Three quest markers, added in the order QUEST_COMPLETE_B, C, M. Each is positioned
            // right after it is added, since indexing by enum needs the item to exist.
            m_menuItems.Add(new MenuItem("", questComplete, itemHeight, itemWidth, scale, col));
            m_menuItems[(int)Items.QUEST_COMPLETE_B].NewPosition(new Vector2(width * 2 * 0.258f, height * 0.31f));
            m_menuItems.Add(new MenuItem("", questComplete, itemHeight, itemWidth, scale, col));
            m_menuItems[(int)Items.QUEST_COMPLETE_C].NewPosition(new Vector2(width * 2 * 0.174f, height * 0.597f));
            m_menuItems.Add(new MenuItem("", questComplete, itemHeight, itemWidth, scale, col));
            m_menuItems[(int)Items.QUEST_COMPLETE_M].NewPosition(new Vector2(width * 2 * 0.460f, height * 0.646f));

            // Square cursor at 1.5 times 13.4% of the height. CenterOrigin lets the rotation in
            // Update spin it about its middle.
            itemHeight = (int)(height * 0.134f * 1.5f);
            itemWidth = itemHeight;
            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/VillageCursor"), itemHeight, itemWidth, scale, col));
            m_menuItems[(int)Items.CURSOR_1].CenterOrigin();
            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/VillageCursor"), itemHeight, itemWidth, scale, col));
            m_menuItems[(int)Items.CURSOR_2].CenterOrigin();

            m_baseItemPos = new Vector2[6];
            m_baseItemPos[(int)Items.WINDOW] = item1.Position;
            for (int i = (int)Items.QUEST_COMPLETE_B; i <= (int)Items.QUEST_COMPLETE_M; ++i)
            {
                m_baseItemPos[i] = m_menuItems[i].Position;
            }
            // Placeholder until ChangeScroll copies in the selected entry's base position.
            m_baseItemPos[(int)Items.CURSOR_1] = Vector2.Zero;
            m_baseItemPos[(int)Items.CURSOR_2] = Vector2.Zero;

            //Set up thingy
            itemHeight = (int)(height * 0.13f);
            itemWidth = (int)(width * 0.3f);
            // Added last, at Items.VILLAGE_DARK. Update's item loop stops before the last item, so
            // this element stays fixed on screen while everything else scrolls.
            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/VillageDarkness"), itemHeight, itemWidth, scale, col)); //dark thing
            m_menuItems[(int)Items.VILLAGE_DARK].NewPosition(new Vector2(width * 0.5f, height * 0.1f));
            m_menuItems[(int)Items.VILLAGE_DARK].CenterOrigin();


            #endregion

            //LOAD QUESTS
            Global.QuestManager.SaveContent();
            // Sets the quest-marker visibility before the first frame draws.
            CheckCompleted();

            //PLAY BIRDS
            m_birdFlock = new BirdFlock(6, new Vector2(-75, 200), new Vector2(610, -85), 75f, 0.15f);
            m_birdFlock.RandomPosOffset = 60;
            m_birdFlock.RandomSpeed = 10f;
            m_birdFlock.RandomScale = 0.03f;
            m_birdFlock.SendTime = 0.5f;
            m_birdFlock.RandomSendTime = 0.5f;

            //SHOW CURSOR
            ScreenManager.ShowCursor = true;
        }


        protected override void LateInit()
        {
            base.LateInit();
            // Tutorial branch: selection starts on stored entry 3. The navigation rules then keep
            // it within entries 3 to 5 and pin the scroll at the right edge.
            if (Global.QuestManager.GameProg == Quests.QuestManager.GameProgress.AFTER_COMMANDER)
            {
                m_selectedEntry.Y = 3;
                // ChangeScroll(true) at the end of this method overwrites this with the clamped
                // target.
                m_currentScroll = m_maxScroll * 0.9f;
                MessageBoxScreen message = new MessageBoxScreen(LanguageXML.Strings[131], false, 2, "Textures/Menus/MessageBoxImages/tutorial1");
                ScreenManager.AddScreen(message, ControllingPlayer);
            }
            else if (Global.QuestManager.GameProg == Quests.QuestManager.GameProgress.AFTER_KILLS)
            {
                MessageBoxScreen message = new MessageBoxScreen(LanguageXML.Strings[134], false, 2, "Textures/Menus/MessageBoxImages/tutorial4");
                ScreenManager.AddScreen(message, ControllingPlayer);
            }

            else if (Global.QuestManager.GameProg == Quests.QuestManager.GameProgress.END_GAME || Global.QuestManager.TotalProgress == 16)
            {
                MessageBoxScreen message = new MessageBoxScreen(LanguageXML.Strings[145], false);
                // Both handlers go to the same method, so accepting or cancelling this message
                // starts the arena.
                message.Accepted += new EventHandler<PlayerIndexEventArgs>(ArenaConfirmed);
                message.Cancelled += new EventHandler<PlayerIndexEventArgs>(ArenaConfirmed);
                ScreenManager.AddScreen(message, ControllingPlayer);
            }

            // Snaps the scroll so the screen opens already centred on the selection, with no
            // easing slide.
            ChangeScroll(true);
        }


        #endregion
        
        #region Update and Draw


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            //Recheck quests
            if (Global.QuestManager.VilQuestUpdate)
            {
                Global.QuestManager.VilQuestUpdate = false;
                CheckCompleted();
            }

            //Check new powers
            if (Global.QuestManager.SecondQuestUpdate && !otherScreenHasFocus)
            {
                m_logTimer += dt;

                if (m_logTimer >= 0.5f)
                {
                    Global.QuestManager.SecondQuestUpdate = false;
                    // The power log is added first, so the message box lands above it.
                    ScreenManager.AddScreen(new PowerLogScreen(), ControllingPlayer);
                    MessageBoxScreen message = new MessageBoxScreen(LanguageXML.Strings[139], false);
                    ScreenManager.AddScreen(message, ControllingPlayer);
                }
            }

            //Menu Items Updates
            m_currentScroll = MathHelper.Lerp(m_currentScroll, m_wantedScroll, 0.1f);
            // Length of a [1, 6] array is 6, so this covers the single row. Rewriting from the
            // base positions each frame means the half-size shift made in LoadContent no longer
            // applies.
            for (int i = 0; i < m_menuEntries.Length; ++i)
            {
                m_menuEntries[0, i].NewPosition(m_baseEntryPos[i] - new Vector2(m_currentScroll, 0));
            }

            // Count - 1 skips the last item, VILLAGE_DARK, so it stays fixed. The loop runs from
            // WINDOW to CURSOR_2, which matches m_baseItemPos's six slots.
            for (int i = (int)Items.WINDOW; i < m_menuItems.Count - 1; ++i)
            {
                m_menuItems[i].NewPosition(m_baseItemPos[i] - new Vector2(m_currentScroll, 0));
            }

            // The two cursors sit on the same point and spin in opposite directions at 1 radian
            // per second, forming a counter-rotating ring.
            m_menuItems[(int)Items.CURSOR_1].Rotation += dt;
            m_menuItems[(int)Items.CURSOR_2].Rotation -= dt;


            m_villageGlow.NewPosition(m_menuItems[(int)Items.WINDOW].Position);
            m_villageGlow2.NewPosition(m_menuItems[(int)Items.WINDOW].Position);

            // Triangle wave at 0.5 per second, so 0 to 1 takes 2 s and a full cycle takes 4 s. The
            // value can pass 0 or 1 by one frame's step before it turns.
            m_villageGlowAlpha += (m_villageGlowAlphaUp ? dt : -dt) * 0.5f;
            if (m_villageGlowAlpha >= 1)
            {
                m_villageGlowAlphaUp = false;
            }
            else if (m_villageGlowAlpha <= 0)
            {
                m_villageGlowAlphaUp = true;
            }
            // Runs at 0.4 per second, giving a 5 s cycle, so the two glows drift in and out of
            // phase.
            m_villageGlow2Alpha += (m_villageGlow2AlphaUp ? dt : -dt) * 0.4f;
            if (m_villageGlow2Alpha >= 1)
            {
                m_villageGlow2AlphaUp = false;
            }
            else if (m_villageGlow2Alpha <= 0)
            {
                m_villageGlow2AlphaUp = true;
            }

            m_birdFlock.Update(gameTime);
            // Negative scroll keeps the flock aligned with the backdrop as it slides.
            m_birdFlock.Position = new Vector2(-m_currentScroll, 0);
        }


        public override void HandleInput(InputState input)
        {
            if (input.IsMenuLeft(ControllingPlayer))
            {
                if (m_menuEntries != null)
                {
                    // Decrement first, then wrap. During AFTER_COMMANDER, going left from 3 wraps
                    // to the last entry (5), so entries 0 to 2 cannot be reached.
                    m_selectedEntry.Y--;
                    ScreenManager.Navigated();

                    if (Global.QuestManager.GameProg == Quests.QuestManager.GameProgress.AFTER_COMMANDER)
                    {
                        if (m_selectedEntry.Y < 3)
                        {
                            m_selectedEntry.Y = m_menuEntries.GetLength(1) - 1;
                        }
                    }
                    else
                    {
                        if (m_selectedEntry.Y < 0)
                        {
                            m_selectedEntry.Y = m_menuEntries.GetLength(1) - 1;
                        }
                    }

                    // Retargets the scroll, title and cursors for the new selection.
                    ChangeScroll();
                }
            }

            if (input.IsMenuRight(ControllingPlayer))
            {
                if (m_menuEntries != null)
                {
                    m_selectedEntry.Y++;
                    ScreenManager.Navigated();

                    // Past the end, the selection wraps to 3 during AFTER_COMMANDER and to 0
                    // otherwise, matching the lower bound used for left movement.
                    if (m_selectedEntry.Y >= m_menuEntries.GetLength(1))
                    {
                        if (Global.QuestManager.GameProg == Quests.QuestManager.GameProgress.AFTER_COMMANDER)
                        {
                            m_selectedEntry.Y = 3;
                        }
                        else
                        {
                            m_selectedEntry.Y = 0;
                        }
                    }

                    ChangeScroll();
                }
            }

            // Debug shortcut: forces MID_GAME, which ends any tutorial stage, and completes the
            // tracked quest if there is one.
            if (input.IsCompleteQuest(ControllingPlayer))
            {
                Global.QuestManager.GameProg = Quests.QuestManager.GameProgress.MID_GAME;
                // -Vector2.One means no quest is tracked (right after a claim).
                if (Global.QuestManager.TrackedQuestID != -Vector2.One)
                    Global.QuestManager.TrackedQuest.CheatComplete();
            }

            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // X is the row (always 0) and Y the column. The base class is expected to raise
                // the entry's Selected event.
                OnSelectEntry((int)m_selectedEntry.X, (int)m_selectedEntry.Y, playerIndex);
            }
            else if (input.IsPauseGame(ControllingPlayer) || input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // Cancel opens the pause menu rather than leaving the screen; OnCancel is not
                // reached from this method.
                ScreenManager.AddScreen(new PauseMenuScreen(true), ControllingPlayer);
            }

            if (input.IsMap(ControllingPlayer))
            {
                ScreenManager.AddScreen(new MapScreen(), ControllingPlayer);
            }
        }

        /// <summary>
        /// Empty override: pointer movement performs no navigation from this method. A
        /// pointer-driven selection change reaches ChangeScroll through MouseChangedEntry.
        /// </summary>
        protected override void MouseNavigation(int _x, int _y)
        {
        }


        public override void Draw(GameTime gameTime)
        {
            // The base draws the entries and items; the glow and title passes below are layered on
            // top.
            base.Draw(gameTime);
            // Draw Village Glow

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Additive blending brightens the paintover underneath. Each glow's alpha is its pulse
            // value scaled by the screen transition.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            m_villageGlow.Draw(ScreenManager, gameTime, TransitionAlpha * m_villageGlowAlpha);
            m_villageGlow2.Draw(ScreenManager, gameTime, TransitionAlpha * m_villageGlow2Alpha);
            spriteBatch.End();

            // Draw Title
            spriteBatch.Begin();
            m_birdFlock.Draw(spriteBatch, gameTime);
            // Drawn with m_titleOrigin at half the measured text size, so the title is centred on
            // m_titlePosition.
            spriteBatch.DrawString(font, m_menuTitle, m_titlePosition, m_titleColor * TransitionAlpha, 0, m_titleOrigin, m_titleScale, SpriteEffects.None, 0);
            spriteBatch.End();
        }

        #endregion


        #region Handling events
        /// <summary>
        /// Does nothing during AFTER_KILLS. Otherwise it loads the level only when progress is not
        /// AFTER_REFINE and a quest is tracked (-Vector2.One means none); in every other case it
        /// shows a message instead.
        /// </summary>
        protected void GoToLevel(GameplayScreen.GameLevel _level)
        {
            //GoToLevel
            if (Global.QuestManager.GameProg != Quests.QuestManager.GameProgress.AFTER_KILLS)
            {
                if (Global.QuestManager.GameProg != Quests.QuestManager.GameProgress.AFTER_REFINE && Global.QuestManager.TrackedQuestID != -Vector2.One)
                {
                    LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new GameplayScreen(_level));
                    // Quest state is saved after the load is requested.
                    Global.QuestManager.SaveContent();
                }
                else
                {
                    MessageBoxScreen message = new MessageBoxScreen(LanguageXML.Strings[80], false);
                    ScreenManager.AddScreen(message, ControllingPlayer);
                }
            }
        }

        void NecroSelected(object sender, PlayerIndexEventArgs e)
        {
            GoToLevel(GameplayScreen.GameLevel.NECRO);
        }

        void CastleSelected(object sender, PlayerIndexEventArgs e)
        {
            GoToLevel(GameplayScreen.GameLevel.CASTLE);
        }

        void MineSelected(object sender, PlayerIndexEventArgs e)
        {
            GoToLevel(GameplayScreen.GameLevel.MINE);
        }

        void ArenaSelected(object sender, PlayerIndexEventArgs e)
        {
            // The arena is blocked during both AFTER_KILLS and AFTER_REFINE. ArenaConfirmed has no
            // such check.
            if (Global.QuestManager.GameProg != Quests.QuestManager.GameProgress.AFTER_KILLS && Global.QuestManager.GameProg != Quests.QuestManager.GameProgress.AFTER_REFINE)
            {
                LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen(GameplayScreen.GameLevel.ARENA));
            }
        }

        void BlacksmithSelected(object sender, PlayerIndexEventArgs e)
        {
            // The blacksmith is the one NPC with no progress gate.
            ScreenManager.AddScreen(new QuestScreen(QuestScreen.NPC.BLACKSMITH), e.PlayerIndex);
        }

        void ChemistSelected(object sender, PlayerIndexEventArgs e)
        {
            if (Global.QuestManager.GameProg != Quests.QuestManager.GameProgress.AFTER_KILLS)
            {
                ScreenManager.AddScreen(new QuestScreen(QuestScreen.NPC.CHEMIST), e.PlayerIndex);
            }
        }

        void MageSelected(object sender, PlayerIndexEventArgs e)
        {
            if (Global.QuestManager.GameProg != Quests.QuestManager.GameProgress.AFTER_KILLS)
            {
                ScreenManager.AddScreen(new QuestScreen(QuestScreen.NPC.MAGE), e.PlayerIndex);
            }
        }


        /// <summary>
        /// Saves quest progress before returning to the main menu.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Global.QuestManager.SaveContent();
            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new MainMenuScreen());
        }
        #endregion


        #region Helper Methods
        /// <summary>
        /// Centres the selected entry: target = base X - viewport width / 2, clamped. At 1920 wide,
        /// stored entry 3 (base X ≈ 2362) gives 1402, which is within [0, 1920]. Stored entry 0 (≈
        /// 457) gives -503, which is clamped to 0.
        /// </summary>
        protected void ChangeScroll()
        {
            float minScroll = m_minScroll;

            if (Global.QuestManager.GameProg == Quests.QuestManager.GameProgress.AFTER_COMMANDER)
            {
                // Setting min equal to max locks the scroll at the right edge during the tutorial
                // stage.
                minScroll = m_maxScroll * 1.0f;
            }

            m_wantedScroll = m_baseEntryPos[(int)m_selectedEntry.Y].X + ScreenManager.GraphicsDevice.Viewport.Width * -0.5f;
            m_wantedScroll = MathHelper.Clamp(m_wantedScroll, minScroll, m_maxScroll);
            // Titles for stored entries 0 to 5 are strings 73 to 78; string 72 is the initial
            // title from LoadContent.
            m_menuTitle = LanguageXML.Strings[72 + (int)m_selectedEntry.Y + 1];

            m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle) * 0.5f;

            // Both cursors move to the selected entry's base point; Update subtracts the scroll
            // like any other item.
            m_baseItemPos[(int)Items.CURSOR_1] = m_baseEntryPos[(int)m_selectedEntry.Y];
            m_baseItemPos[(int)Items.CURSOR_2] = m_baseEntryPos[(int)m_selectedEntry.Y];
        }
        /// <summary>
        /// The flag's value is ignored: any call to this overload snaps the current scroll to the
        /// target.
        /// </summary>
        protected void ChangeScroll(bool _instant)
        {
            ChangeScroll();
            m_currentScroll = m_wantedScroll;
        }

        protected void ArenaConfirmed(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen(GameplayScreen.GameLevel.ARENA));
        }

        public void CheckCompleted()
        {
            bool blacksmith = false;
            bool chemist = false;
            bool mage = false;

            // Each pass checks one line per NPC. Once an NPC's flag is true, its remaining lines
            // are skipped.
            for (int i = 0; i < 3; ++i)
            {
                if (!blacksmith)
                {
                    int index = Global.QuestManager.GetQuestLineLevel(i);
                    // A level of 5 or more means the line has no current quest left to check.
                    if (index < 5)
                    {
                        Quests.Quest quest = Global.QuestManager.GetQuest(i, index);
                        if (quest.Completed == true && quest.Confirmed == false)
                            blacksmith = true;
                    }
                }

                if (!chemist)
                {
                    int index = Global.QuestManager.GetQuestLineLevel(i + 3);
                    if (index < 5)
                    {
                        Quests.Quest quest = Global.QuestManager.GetQuest(i + 3, index);
                        if (quest.Completed == true && quest.Confirmed == false)
                            chemist = true;
                    }
                }

                if (!mage)
                {
                    int index = Global.QuestManager.GetQuestLineLevel(i + 6);
                    if (index < 5)
                    {
                        Quests.Quest quest = Global.QuestManager.GetQuest(i + 6, index);
                        if (quest.Completed == true && quest.Confirmed == false)
                            mage = true;
                    }
                }
            }

            // Markers are hidden again when nothing is pending, so a confirmed quest clears its
            // marker on the next recheck.
            m_menuItems[(int)Items.QUEST_COMPLETE_B].Visible = blacksmith;
            m_menuItems[(int)Items.QUEST_COMPLETE_C].Visible = chemist;
            m_menuItems[(int)Items.QUEST_COMPLETE_M].Visible = mage;
        }
        #endregion

        /// <summary>
        /// Keeps scroll, title and cursors in step when the selection changes through the pointer
        /// rather than the keys.
        /// </summary>
        public override void MouseChangedEntry()
        {
            ChangeScroll();
        }
    }
}
