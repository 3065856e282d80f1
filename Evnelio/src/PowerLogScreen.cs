/*
 * Builds a pop-up menu screen that shows a 3×3 grid of powers, a text panel for the selected
 * power, level dots, a progress bar and a sword preview. LoadContent creates every item, sizing
 * and placing each one as a fraction of the viewport. It fills the dots and the progress bar from
 * the quest manager's power levels, then fills the text panel for the current cell. HandleInput
 * moves the selection around the grid with wrap-around and refreshes the text after each move. An
 * embedded SwordViewerScreen shares this screen's ScreenManager, is loaded at the end of
 * LoadContent, and is updated, drawn and destroyed together with this screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Evnelio.SwordViewer;

namespace Evnelio
{
    /// <summary>
    /// Power Log oS.Q
    /// </summary>
    class PowerLogScreen : MenuScreen
    {
        // Constants
        protected enum Items
        {
            WINDOW, // Background
            PROGRESS, // Progress bar
            CURRENT, // Shows which is the current power
            POWER_NAME, // The corresponding power name
            POWER_STATS, // The stats of the corresponding power
            DOTS_START, // The dots set
            END // Ending
        }

        // Other screens
        protected SwordViewerScreen m_swordViewer; // The sword viewer

        /// <summary>
        /// Constructor.
        /// </summary>
        public PowerLogScreen()
            : base("")
        {
            // The viewer is only constructed here; its content is loaded in LoadPowerLog, because
            // it needs this screen's ScreenManager, which is used only from LoadContent onward.
            m_swordViewer = new SwordViewerScreen();
            IsPopup = true;
            m_hasBackButton = true;
        }

        /// <summary>
        /// Loads the content.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            // Load window
            Viewport vp = this.ScreenManager.GraphicsDevice.Viewport;
            float height = vp.Height;
            float width = this.ScreenManager.GraphicsDevice.Viewport.Width;
            float scale = width;
            // Every scale below is relative to a 1920-pixel-wide layout; a 1280-pixel-wide
            // viewport gives 1280 / 1920 ≈ 0.667.
            scale /= 1920; // Max resolution setting
            // Load button properties
            // Small button
            Color color = new Color(255, 211, 0);

            // Grid cells are two thirds of a base size; on a 1080-pixel-high viewport the height
            // is (int)(1080 * 0.159 * 0.66) = 113 pixels.
            int menuEntryHeight = (int)(height * 0.159f * 0.66f);
            int menuEntryWidth = (int)(width * 0.095f * 0.66f);

            MenuTitle = LanguageXML.Strings[94];
            m_titlePosition = new Vector2(width * 0.26f, height * 0.175f);
            m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle) / 2;
            m_titleColor = color;
            m_titleScale = scale;

            // The scale is reduced only for the grid buttons; the division after the loop restores
            // it so the window keeps the full scale.
            scale *= 0.6f;
            Texture2D blankTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Blank");
            Texture2D selectorTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/BlueSelector");
            // The 3×3 size sets the wrap bounds in HandleInput: GetLength(0) bounds the column X
            // and GetLength(1) bounds the row Y. NewPowerSelected's column/row arithmetic also
            // assumes three of each.
            m_menuEntries = new MenuEntry[3, 3]; // Create menu entries
            for (int i = 0; i < m_menuEntries.GetLength(0); i++)
            {
                for (int j = 0; j < m_menuEntries.GetLength(1); j++)
                {
                    m_menuEntries[i, j] = new MenuButton("", blankTexture, selectorTexture, menuEntryHeight, menuEntryWidth, scale, color);
                    // Column i moves right by 8.7% of the width and row j moves down by 13.4% of
                    // the height; cell (2, 1) sits at (0.325 * width, 0.402 * height).
                    m_menuEntries[i, j].NewPosition(new Vector2(width * ( 0.151f + 0.087f * i ), height * (0.268f + 0.134f * j)));
                }
            }
            scale /= 0.6f;

            // Item List
            // Window
            menuEntryHeight = (int)(height * 0.8f);
            menuEntryWidth = (int)(width * 0.8f);
            Texture2D windowTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/BasePowerLog");
            MenuItem window = new MenuItem("", windowTexture, menuEntryHeight, menuEntryWidth, scale, color);
            // Buttons
            // Back button
            scale *= 0.65f;
            menuEntryHeight = (int)(height * 0.023f);
            menuEntryWidth = (int)(width * 0.125f);
            MenuItem backButton = new MenuItem(LanguageXML.Strings[95], null, menuEntryHeight, menuEntryWidth, scale, color);

            // Select button
            menuEntryHeight = (int)(height * 0.023f);
            menuEntryWidth = (int)(width * 0.225f);
            MenuItem selectButton = new MenuItem(LanguageXML.Strings[96], null, menuEntryHeight, menuEntryWidth, scale, color);
            MenuItem deselectButton = new MenuItem(LanguageXML.Strings[97], null, menuEntryHeight, menuEntryWidth, scale, color);
            // Assing text centeron to be left positioned
            selectButton.TextCentered = false;
            deselectButton.TextCentered = false;
            // Set new positions
            window.NewPosition(new Vector2(width * 0.102f, height * 0.102f));
            backButton.NewPosition(new Vector2(width * 0.263f, height * 0.675f));
            selectButton.NewPosition(new Vector2(width * 0.5f, height * 0.833f));
            deselectButton.NewPosition(new Vector2(width * 0.71f, height * 0.833f));
            // Add
            m_menuItems.Add(window);
            m_menuItems.Add(backButton);
            m_menuItems.Add(selectButton);
            MenuItem currentPower = new MenuItem("POWER_NAME", null, menuEntryHeight, menuEntryWidth, scale * 1.1f, Color.Black);
            m_menuItems.Add(currentPower);
            // Items.POWER_NAME is cast to an index into m_menuItems, so it must match the position
            // where currentPower was added.
            m_menuItems[(int)Items.POWER_NAME].NewPosition(new Vector2(width * 0.55f, height * 0.26f));
            m_menuItems[(int)Items.POWER_NAME].TextCentered = true;
            MenuItem powerStats = new MenuItem("POWER_STATS", null, menuEntryHeight, menuEntryWidth, scale * 1.1f, Color.Black);
            m_menuItems.Add(powerStats);
            m_menuItems[(int)Items.POWER_STATS].NewPosition(new Vector2(width * 0.445f, height * 0.38f));
            m_menuItems[(int)Items.POWER_STATS].TextCentered = false;
            m_menuItems[(int)Items.POWER_STATS].Bold = true;

            // Load dot images
            Texture2D dot = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/GreenDot");
            menuEntryHeight = (int)(height * 0.077f * 0.5f);
            menuEntryWidth = (int)(width * 0.043f * 0.5f);
            MenuDot[,] dotset = new MenuDot[3, 3];
            // The loops read powerLevels[i, j] for i and j from 0 to 2, so the returned array must
            // be at least 3×3.
            int[,] powerLevels = Global.QuestManager.GetPowerLevels();
            int progressSize = 0;
            for (int i = 0; i < dotset.GetLength(0); i++)
            {
                for (int j = 0; j < dotset.GetLength(1); j++)
                {
                    // Menu dot
                    dotset[i, j] = new MenuDot("", dot, menuEntryHeight, menuEntryWidth, scale, Color.White, height * -0.02f);
                    // Each dot set sits at the matching grid cell's position, shifted 1.7% of the
                    // width left and 7.2% of the height down.
                    dotset[i, j].NewPosition(new Vector2(width * (0.134f + 0.087f * i), height * (0.34f + 0.134f * j)));
                    dotset[i, j].DotAmount = powerLevels[i, j];
                    // The sum of all nine levels decides how many progress-bar segments are
                    // created below.
                    progressSize += powerLevels[i, j];
                    m_menuItems.Add(dotset[i, j]);
                }
            }
            // Progress bar
            Texture2D progbar = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ProgbarYellow");
            menuEntryHeight = (int)(height * 0.04f);
            menuEntryWidth = (int)(width * 0.012f);
            // Create each progress bar
            for (int i = 0; i < progressSize - 1; i++)
            {
                m_menuItems.Add(new MenuItem("", progbar, menuEntryHeight, menuEntryWidth, scale, color));
                m_menuItems[m_menuItems.Count - 1].NewPosition(new Vector2(width * ( 0.178f + 0.011f * i ), height * 0.743f));
            }
            // Update new power selected.
            NewPowerSelected();

            // Load Power Log related stuff
            LoadPowerLog();
        }
        /// <summary>
        /// Loads the power log.
        /// </summary>
        protected void LoadPowerLog()
        {
            // The viewer has no ScreenManager of its own, so this one is assigned before its
            // LoadContent, which reads the graphics device and content from it.
            m_swordViewer.ScreenManager = this.ScreenManager;
            m_swordViewer.LoadContent();
        }
        /// <summary>
        /// Unloads the content.
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();

            // Destroy runs after the viewer's own unload; in the viewer it clears the global
            // reference that its Update checks.
            m_swordViewer.UnloadContent();
            m_swordViewer.Destroy();
        }
        /// <summary>
        /// Update the screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (Loaded)
            {
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                // The viewer is updated after the menu, and only while Loaded is true, the same
                // gate used for input and drawing.
                m_swordViewer.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            }
        }
        /// <summary>
        /// Handles input.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (Loaded)
            {
                // Move up button
                if (input.IsMenuUp(ControllingPlayer) && (m_menuEntries != null))
                {
                    // The row is decremented first and then wrapped, so moving up from row 0 goes
                    // to the last row (2).
                    m_selectedEntry.Y--;
                    ScreenManager.Navigated();
                    if (m_selectedEntry.Y < 0)
                        m_selectedEntry.Y = m_menuEntries.GetLength(1) - 1;
                    // Update new power selected.
                    NewPowerSelected();
                }
                // Move down button
                if (input.IsMenuDown(ControllingPlayer) && (m_menuEntries != null))
                {
                    m_selectedEntry.Y++;
                    ScreenManager.Navigated();
                    if (m_selectedEntry.Y >= m_menuEntries.GetLength(1))
                        m_selectedEntry.Y = 0;
                    // Update new power selected.
                    NewPowerSelected();
                }
                PlayerIndex index;
                // Select button
                if (input.IsMenuSelect(ControllingPlayer, out index))
                {
                    OnSelectEntry((int)m_selectedEntry.X, (int)m_selectedEntry.Y, index);
                }
                else if (input.IsMenuCancel(ControllingPlayer, out index))
                {
                    // Back button
                    OnCancel(index);
                }
                // Move left button
                if (input.IsMenuLeft(ControllingPlayer) && (m_menuEntries != null))
                {
                    m_selectedEntry.X--;
                    ScreenManager.Navigated();
                    if (m_selectedEntry.X < 0)
                        m_selectedEntry.X = m_menuEntries.GetLength(0) - 1;
                    // Update new power selected.
                    NewPowerSelected();
                }
                // Move right button
                if (input.IsMenuRight(ControllingPlayer) && (m_menuEntries != null))
                {
                    m_selectedEntry.X++;
                    ScreenManager.Navigated();
                    if (m_selectedEntry.X >= m_menuEntries.GetLength(0))
                        m_selectedEntry.X = 0;
                    // Update new power selected.
                    NewPowerSelected();
                }
                // Back button detect
                BackButtonDetect();
            }
        }
        /// <summary>
        /// Draws the Menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Loaded)
            {
                base.Draw(gameTime);

                // The viewer draws after the menu items, so the sword appears over them inside its
                // own sub-viewport.
                m_swordViewer.Draw(gameTime);
            }
        }
        /// <summary>
        /// Cancels the screen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
        }
        /// <summary>
        /// Assigns values to the power item.
        /// </summary>
        protected void NewPowerSelected()
        {
            int column = (int)m_selectedEntry.X, row = (int)m_selectedEntry.Y;
            int value = column * 3 + row;
            int powerIndex = 101 + row * 3;
            int levelValue = Global.QuestManager.GetQuestLineLevel(value);
            if (column == 1)
                powerIndex += 9;
            if (column == 2)
                powerIndex += 18;
            // Locate new poer name.
            string[] text = LanguageXML.Strings[powerIndex + 2].Split("\n".ToCharArray());
            // For statwatching, split the text in lines.
            text[levelValue] = text[levelValue].Replace(", ", "\n");
            text[levelValue] = text[levelValue].Replace(" at ", "\n");
            // Assign power stats.
            if (levelValue <= 4)
            {
                text[levelValue + 1] = text[levelValue + 1].Replace(", ", "\n");
                text[levelValue + 1] = text[levelValue + 1].Replace(" at ", "\n");
                m_menuItems[(int)Items.POWER_STATS].NewText(
                    LanguageXML.Strings[81] + 
                    levelValue + ":\n" + 
                    text[levelValue] + "\n\n" +
                    LanguageXML.Strings[82] + ":\n" +
                    text[levelValue + 1]);
            }
            else
                m_menuItems[(int)Items.POWER_STATS].NewText(
                    LanguageXML.Strings[81] +
                    levelValue + ":\n" + 
                    text[levelValue]);
            // Assign power name.
            m_menuItems[(int)Items.POWER_NAME].NewText(LanguageXML.Strings[powerIndex]);
        }
        /// <summary>
        /// Updates the menu selection.
        /// </summary>
        public override void MouseChangedEntry()
        {
            // A mouse-driven selection change refreshes the name and stats in the same way as
            // keyboard or pad navigation.
            NewPowerSelected();
        }
    }
}
