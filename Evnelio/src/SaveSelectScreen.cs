/*
 * Builds and runs the save-slot menu. There are eight slots, and each one reads its numbered save
 * file to show the last-played date, total play time and difficulty, or an empty-slot label. Only
 * three slots show at a time. HandleInput keeps m_selectedEntry.Y (the slot), m_selectedOnScreen
 * (its visible row, 0 to 2) and m_selectedOffset (0 down to -5) such that Y = row - offset, and
 * NewPositions and NewSliderPosition lay out the slots and slider from the offset. Choosing a slot
 * loads it or starts a new game, and deleting asks for confirmation first. Any failure while
 * reading the slots sends the game back to the start screen on the next Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using EasyStorage;
using System.IO;
using System.Globalization;
using Evnelio.Quests;

namespace Evnelio
{
    class SaveSelectScreen : MenuScreen
    {
        /// <summary>
        /// These index m_menuItems, so the window and slider added in LoadContent must sit at
        /// indexes 0 and 1.
        /// </summary>
        protected enum Items { WINDOW, SLIDER, END};

        /// <summary>
        /// Row of the selected slot among the three visible rows, from 0 at the top to 2.
        /// </summary>
        protected int m_selectedOnScreen;
        /// <summary>
        /// Scroll amount, 0 at the top and down to -5 for eight slots over three rows; slot i shows
        /// on row i + m_selectedOffset.
        /// </summary>
        protected int m_selectedOffset;

        /// <summary>
        /// Set when reading the slots throws; Update then leaves for the start screen instead of
        /// running the menu.
        /// </summary>
        protected bool m_mustReturnToStart;

        public SaveSelectScreen()
            : base("")
        {
            m_hasBackButton = true;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            if (!Global.QuestManager.DefeatedGoldManticore)
            {
                m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/MenuBackground720p");
            }
            else
            {
                m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/StartScreenManticore");
            }

            Texture2D loadingBar = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/LoadingBar");
            Texture2D loadingHighlight = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/LoadingHighlight");

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            int height = viewport.Height;
            int width = ScreenManager.GraphicsDevice.Viewport.Width;

            // The slot size; each slot is placed later by NewPositions.
            int itemHeight = (int)(0.222f * (float)height);
            int itemWidth = (int)(0.553f * (float)width);
            // Sizes are relative to a 1920-wide screen, so at 1280 pixels the scale is about 0.667
            // and slot text uses 0.7 of that.
            float scale = (float)width;
            scale /= 1920f;
            Color color = Color.Black;

            // The slots sit in the single column of m_menuEntries, so Y indexes the slot and slot
            // i reads save file i + 1.
            MenuSaveSlot[] headers = new MenuSaveSlot[8];

            m_menuEntries = new MenuEntry[1, headers.Length];
            string text = "";

            // The load delegate writes these captured locals, and the slot text is built from them
            // after Load returns.
            DateTime lastPlayed = DateTime.MinValue;
            DateTime timePlayed = DateTime.MinValue;

            int difficulty = 0;

            try
            {
                for (int i = 0; i < headers.Length; ++i)
                {
                    FileAction action = null;
                    // Stays true unless the file's first line holds a game, so a missing file or
                    // one marked with -1 shows the empty-slot label.
                    bool fileEmpty = true;

                    if (Global.SaveDevice.FileExists(Global.containerName, Global.fileName_save + (i + 1).ToString()))
                    {
                        IAsyncSaveDevice saveDevice = Global.SaveDevice;
                        string container = Global.containerName;
                        string file = Global.fileName_save + (i + 1).ToString();

                        // A first line containing SaveTags[0] means tagged lines follow for last
                        // played, time played and difficulty. Otherwise the older layout has two
                        // bare date lines and a skipped line, and is shown as difficulty 1.
                        action = delegate(Stream stream)
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                string firstLine = reader.ReadLine();
                                if (!firstLine.Contains("-1"))
                                {
                                    fileEmpty = false;
                                    if (firstLine.Contains(Global.QuestManager.SaveTags[0]))
                                    {
                                        string tagValue;
                                        Global.QuestManager.LoadString(Global.QuestManager.SaveTags[1], reader.ReadLine(), out tagValue);
                                        // Dates are parsed with the invariant culture, so a save
                                        // reads the same whatever the system culture is.
                                        lastPlayed = DateTime.Parse(tagValue, CultureInfo.InvariantCulture);
                                        Global.QuestManager.LoadString(Global.QuestManager.SaveTags[2], reader.ReadLine(), out tagValue);
                                        timePlayed = DateTime.Parse(tagValue, CultureInfo.InvariantCulture);
                                        Global.QuestManager.LoadInt(Global.QuestManager.SaveTags[3], reader.ReadLine(), out difficulty);
                                        Global.QuestManager.LoadInt(Global.QuestManager.SaveTags[4], reader.ReadLine(), out difficulty);
                                    }
                                    else //old save version
                                    {
                                        lastPlayed = DateTime.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                                        timePlayed = DateTime.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                                        reader.ReadLine();
                                        difficulty = 1;
                                    }
                                }
                            }
                        };
                        // The text below uses the values the action left, so it relies on Load
                        // having run the action before it returns.
                        saveDevice.Load(container, file, action);

                        // Play time is shown as total hours and minutes; 1 day 3:05 shows "27:05".
                        string minutes = (int)(timePlayed - DateTime.MinValue).TotalHours + ":";
                        // Minutes are padded to two digits, so 5 minutes shows as ":05".
                        if (timePlayed.Minute < 10)
                        {
                            minutes += "0" + timePlayed.Minute;
                        }
                        else
                        {
                            minutes += timePlayed.Minute;
                        }

                        // A difficulty of 0 picks string 70, and any other value picks string 71.
                        text = LanguageXML.Strings[63]
                            + lastPlayed.ToShortDateString() + "                "
                            + (difficulty == 0 ? LanguageXML.Strings[70] : LanguageXML.Strings[71])
                            + " " + "\n"
                            + LanguageXML.Strings[64]
                            + minutes;
                    }
                    if (fileEmpty)
                    {
                        text = LanguageXML.Strings[65];
                    }

                    // Every slot gets an entry, empty or not, and all of them share SaveSelected.
                    headers[i] = new MenuSaveSlot(text, LanguageXML.Strings[62] + (i + 1).ToString(), loadingBar, loadingHighlight, itemHeight, itemWidth, scale * 0.7f, color);
                    
                    headers[i].Selected += SaveSelected;
                    m_menuEntries[0, i] = headers[i];
                }
            }
            catch
            {
                // Any exception, whether from the device or from parsing a malformed save, stops
                // building slots here, so entries after the failing slot stay null.
                m_mustReturnToStart = true;
            }

            Texture2D baseLoading = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/BaseLoading");
            Texture2D loadingSlider = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/LoadingSlider");

            // The window backdrop covers 80% of each screen axis and is offset by about 10% on
            // each side.
            itemHeight = (int)(0.8f * (float)height);
            itemWidth = (int)(0.8f * (float)width);

            MenuItem baseItem = new MenuItem("", baseLoading, itemHeight, itemWidth, scale, Color.White);
            itemHeight = (int)(0.272f * (float)height);
            itemWidth = (int)(0.053f * (float)width);
            MenuItem sliderItem = new MenuItem("", loadingSlider, itemHeight, itemWidth, scale, Color.White);

            baseItem.NewPosition(new Vector2(0.102f * width, 0.102f * height));

            // Order matters: Items.WINDOW and Items.SLIDER read these two by index.
            m_menuItems.Add(baseItem);
            m_menuItems.Add(sliderItem);

            itemHeight = (int)(0.119f * (float)height);
            itemWidth = (int)(0.067f * (float)width);
            // A button icon with a yellow, left-aligned label near the bottom of the screen.
            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ButtonX"), itemHeight, itemWidth, scale, Color.White));
            m_menuItems[m_menuItems.Count - 1].NewPosition(new Vector2(0.295f * width, 0.879f * height));
            m_menuItems.Add(new MenuItem(LanguageXML.Strings[66], null, itemHeight, itemWidth, scale * 0.66f, new Color(255, 211, 0)));
            m_menuItems[m_menuItems.Count - 1].NewPosition(new Vector2(0.35f * width, 0.918f * height));
            m_menuItems[m_menuItems.Count - 1].TextCentered = false;

            // Layout is skipped after a failure, because NewPositions touches every row and some
            // entries would be null.
            if (!m_mustReturnToStart)
            {
                NewPositions();
                NewSliderPosition();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base update runs only while the slots loaded; otherwise every Update returns to
            // the start screen.
            if (!m_mustReturnToStart)
            {
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            }
            else
            {
                ScreenManager.ReturnToStart();
            }
        }

        public override void HandleInput(InputState input)
        {
            // Moving up raises the selection one slot, and if it leaves the top visible row the
            // view scrolls by raising the offset. For example, Y 3 on row 0 at offset -3 becomes Y
            // 2 on row 0 at offset -2.
            if (input.IsMenuUp(ControllingPlayer))
            {
                if (m_selectedEntry.Y > 0)
                {
                    m_selectedEntry.Y -= 1;
                    m_selectedOnScreen -= 1;
                    ScreenManager.Navigated();
                }
                if (m_selectedOnScreen < 0 )
                {
                    m_selectedOnScreen = 0;
                    m_selectedOffset += 1;
                    NewPositions();
                    NewSliderPosition();
                }
            }

            // Moving down mirrors this: leaving the third row lowers the offset, which stops at -5
            // because Y stops at the last slot. For example, Y 2 on row 2 at offset 0 becomes Y 3
            // on row 2 at offset -1.
            if (input.IsMenuDown(ControllingPlayer))
            {
                if (m_selectedEntry.Y < m_menuEntries.GetLength(1) - 1)
                {
                    m_selectedEntry.Y += 1;
                    m_selectedOnScreen += 1;
                    ScreenManager.Navigated();
                }
                if (m_selectedOnScreen > 2)
                {
                    m_selectedOnScreen = 2;
                    m_selectedOffset -= 1;
                    NewPositions();
                    NewSliderPosition();
                }
            }

            PlayerIndex playerIndex;
            // A mouse click selects only while the pointer is over an entry; other select inputs
            // always act on the current entry. Select, delete and cancel are exclusive within one
            // call.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (input.IsMouseButtonClicked(MouseButtons.LEFT_BUTTON))
                {
                    if (m_mouseHovering)
                    {
                        OnSelectEntry((int)m_selectedEntry.X, (int)m_selectedEntry.Y, playerIndex);
                    }
                }
                else
                {
                    OnSelectEntry((int)m_selectedEntry.X, (int)m_selectedEntry.Y, playerIndex);
                }
            }
            else if (input.IsDeleteSave(ControllingPlayer))
            {
                DeleteSave();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }

            if (input.IsMouseButtonClicked(MouseButtons.WHEEL_DOWN))
            {
                // The wheel scrolls the view by one slot, within the 0 to -5 scroll range, and
                // selects the entry on its top row (down) or bottom row (up).
                if (m_selectedOffset < 0)
                {
                    m_selectedOnScreen = 0;
                    m_selectedOffset += 1;
                    // This restores Y = row - offset. From offset -2, a wheel-down gives offset -1
                    // and row 0, so entry 1 is selected.
                    m_selectedEntry.Y = m_selectedOnScreen - m_selectedOffset;
                    NewPositions();
                    NewSliderPosition();
                }
            }
            else if (input.IsMouseButtonClicked(MouseButtons.WHEEL_UP))
            {
                if (m_selectedOffset > -5)
                {
                    m_selectedOnScreen = 2;
                    m_selectedOffset -= 1;
                    // From offset 0, a wheel-up gives offset -1 and row 2, so entry 3 is selected.
                    m_selectedEntry.Y = m_selectedOnScreen - m_selectedOffset;
                    NewPositions();
                    NewSliderPosition();
                }
            }

            BackButtonDetect();
        }

        /// <summary>
        /// Starts play from the selected slot. It clears quest state, loads the slot if its file
        /// exists and sets up a new game when nothing was loaded. It then opens difficulty
        /// selection for a new game or the loading screen into the village otherwise.
        /// </summary>
        void SaveSelected(object sender, PlayerIndexEventArgs e)
        {
            // Save IDs are 1-based to match the file names, so entry 0 is save 1.
            Global.SaveGameID = (int)m_selectedEntry.Y + 1;
            // Cleared first so that neither a loaded save nor a new game inherits the previous
            // slot's progress.
            Global.QuestManager.HardReset();

            bool loaded = true;
            bool success = true;

            bool returnToStart = false;

            try
            {
                // LoadData returns true when the slot holds no game, so loaded stays true for a
                // missing or emptied file and takes the new-game branch below; a save read back
                // makes it false.
                if (Global.SaveDevice.FileExists(Global.containerName, Global.fileName_save + Global.SaveGameID.ToString()))
                {
                    loaded = Global.QuestManager.LoadData();
                    // Marked mid-game after loading; a slot that loaded nothing is reset to
                    // BEFORE_COMMANDER below when the device is ready.
                    Global.QuestManager.GameProg = QuestManager.GameProgress.MID_GAME;
                }

                if (loaded)
                {
                    if (Global.SaveDevice.IsReady)
                    {
                        // An empty slot starts a new game from its first stage.
                        Global.TimePlayed = DateTime.MinValue;
                        Global.QuestManager.GameProg = QuestManager.GameProgress.BEFORE_COMMANDER;
                        Global.QuestManager.LifeNecro = false;
                        Global.QuestManager.LifeCastle = false;
                        Global.QuestManager.LifeMine = false;
                        Global.QuestManager.ComboPopupPassedNuke = false;
                        Global.QuestManager.ComboPopupPassedSolar = false;
                        Global.QuestManager.ComboPopupPassedSoul = false;
                        Global.QuestManager.ComboPopupPassedGhost = false;
                    }
                }
                else
                {
                    // A save was read back. The trial cannot continue it and shows a message;
                    // the full game goes on to the next screen.
                    if (Guide.IsTrialMode)
                    {
                        success = false;
                        MessageBoxScreen trialMessage = new MessageBoxScreen(LanguageXML.Strings[68], false);
                        ScreenManager.AddScreen(trialMessage, ControllingPlayer);
                    }
                }

                Global.StartPlayed = DateTime.Now;
            }
            catch
            {
                // Any failure while loading returns to the start screen and blocks the screen
                // changes below.
                ScreenManager.ReturnToStart();
                returnToStart = true;
            }

            if (success && !returnToStart)
            {
                // A new game goes to difficulty selection, and a loaded game goes through the
                // loading screen to the village.
                if (Global.QuestManager.GameProg == QuestManager.GameProgress.BEFORE_COMMANDER)
                {
                    ScreenManager.AddScreen(new DifficultyScreen(), e.PlayerIndex);
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, e.PlayerIndex, new VillageScreen());
                }
            }
        }

        protected void DeleteSave()
        {
            // Only a slot whose text differs from the empty label, string 65, can be deleted.
            if (m_menuEntries[0, (int)m_selectedEntry.Y].Text != LanguageXML.Strings[65])
            {
                string message = LanguageXML.Strings[67];

                MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message);

                // Deletion waits until the player accepts the message box.
                confirmExitMessageBox.Accepted += DeleteSaveConfirmed;

                ScreenManager.AddScreen(confirmExitMessageBox, ControllingPlayer);
            }
        }

        protected void DeleteSaveConfirmed(object sender, PlayerIndexEventArgs e)
        {
            // Deletes the slot selected when the box is accepted, then shows it as empty so a
            // second delete request is ignored.
            Global.QuestManager.DeleteSave((int)m_selectedEntry.Y + 1);
            m_menuEntries[0, (int)m_selectedEntry.Y].Text = LanguageXML.Strings[65];
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
        }

        /// <summary>
        /// Places slot i on row i + m_selectedOffset, starting at 0.153 of the height with rows
        /// 0.236 of the height apart. Rows outside 0 to 2 are moved 1000 pixels off screen.
        /// </summary>
        protected void NewPositions()
        {
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            int height = viewport.Height;
            int width = ScreenManager.GraphicsDevice.Viewport.Width;

            Vector2 screenPos;

            int i;
            for (i = 0; i < m_menuEntries.GetLength(1); ++i)
            {
                // At 720 pixels high with offset -1, slot 3 is on row 2 at y = 110.16 + 339.84 =
                // 450.
                screenPos = new Vector2(0.227f * width, 0.153f * height + 0.236f * height * (i + m_selectedOffset));
                if (i + m_selectedOffset < 0)
                {
                    screenPos.Y -= 1000;
                }
                else if (i + m_selectedOffset > 2)
                {
                    screenPos.Y += 1000;
                }
                m_menuEntries[0, i].NewPosition(screenPos);
            }
        }

        /// <summary>
        /// The slider moves 0.08 of the height per scroll step; at 720 pixels high it runs from y
        /// 115.2 at offset 0 to 403.2 at offset -5.
        /// </summary>
        protected void NewSliderPosition()
        {
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            int height = viewport.Height;
            int width = ScreenManager.GraphicsDevice.Viewport.Width;

            m_menuItems[(int)Items.SLIDER].NewPosition(new Vector2(0.823f * width, 0.16f * height - 0.08f * height * m_selectedOffset));
        }

        public override void MouseChangedEntry()
        {
            base.MouseChangedEntry();
        }
    }
}
