/*
 * Runs the in-game pause popup in a full or short form chosen at construction. LoadContent sets
 * the title and builds six buttons, keeping all of them in the full form or all but
 * return-to-village in the short form. It then adds two gears and a window whose height, texture
 * and gear placement depend on the form. Update spins the gears, and the pause input closes the
 * popup again. Power log, map, options and help open screens on top, while village return and
 * quitting first raise a confirmation box whose Accepted handler does the work.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    internal class PauseMenuScreen : MenuScreen
    {
        /// <summary>
        /// Indices into m_menuItems. They hold only because the gears and then the window are added
        /// in this order.
        /// </summary>
        protected enum Items
        {
            GEAR_1,
            GEAR_2,
            WINDOW,
            END
        }

        /// <summary>
        /// True for the short form: no return-to-village entry, a shorter window, a different quit
        /// message and gears set higher.
        /// </summary>
        protected bool m_short;

        /// <summary>
        /// Gives the full form, since m_short keeps its default of false.
        /// </summary>
        public PauseMenuScreen() : base("")
        {
            IsPopup = true;

            m_hasBackButton = true;
        }

        public PauseMenuScreen(bool _short) : base("")
        {
            m_short = _short;
            IsPopup = true;

            m_hasBackButton = true;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            int vH = viewport.Height;
            int vW = ScreenManager.GraphicsDevice.Viewport.Width;
            // Scale against a 1920-wide layout. The title uses it at full size and the button text
            // at 80 percent.
            float ratio = vW; ratio /= 1920;

            // Set up title
            Color titleColor = new Color(255, 211, 0);
            MenuTitle = LanguageXML.Strings[85];
            m_titlePosition = new Vector2((float)vW * 0.5f, (float)vH * .267f);
            // Half the measured text size as origin centers the title on its position halfway
            // across the screen.
            m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle) * 0.5f;
            m_titleColor = titleColor;
            m_titleScale = ratio;

            Texture2D dummyTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Blank");
            Texture2D selectorTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/TitlePauseSelector");

            // Set up items
            {
                // Buttons are 1.5 times a base size; at 1280x720 that is 720*0.066 = 47 high and
                // 1280*0.294 = 376 wide after truncation.
                int height = (int)((float)vH * 0.044f * 1.5f);
                int width = (int)((float)vW * 0.196f * 1.5f);
                ratio *= 0.8f;
                MenuEntry powerLogMenuEntry = new MenuButton(LanguageXML.Strings[86], dummyTexture, selectorTexture, height, width, ratio, titleColor);
                MenuEntry mapMenuEntry = new MenuButton(LanguageXML.Strings[87], dummyTexture, selectorTexture, height, width, ratio, titleColor);
                MenuEntry optionsMenuEntry = new MenuButton(LanguageXML.Strings[88], dummyTexture, selectorTexture, height, width, ratio, titleColor);
                MenuEntry helpMenuEntry = new MenuButton(LanguageXML.Strings[14], dummyTexture, selectorTexture, height, width, ratio, titleColor);
                MenuEntry returnMenuEntry = new MenuButton(LanguageXML.Strings[89], dummyTexture, selectorTexture, height, width, ratio, titleColor);
                // All six buttons and their handlers are created in both forms; the short form
                // simply leaves the return entry out of the grid.
                MenuEntry quitGameMenuEntry = new MenuButton(LanguageXML.Strings[91], dummyTexture, selectorTexture, height, width, ratio, titleColor);

                powerLogMenuEntry.Selected += PowerLogSelected;
                mapMenuEntry.Selected += MapSelected;
                optionsMenuEntry.Selected += OptionsSelected;
                helpMenuEntry.Selected += HelpSelected;
                returnMenuEntry.Selected += VillageEntrySelected;
                quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

                if (!m_short)
                {
                    // One row, with the second dimension counting entries; the placement loop
                    // reads that dimension.
                    m_menuEntries = new MenuEntry[1, 6];
                    m_menuEntries[0, 0] = powerLogMenuEntry;
                    m_menuEntries[0, 1] = mapMenuEntry;
                    m_menuEntries[0, 2] = optionsMenuEntry;
                    m_menuEntries[0, 3] = helpMenuEntry;
                    m_menuEntries[0, 4] = returnMenuEntry;
                    m_menuEntries[0, 5] = quitGameMenuEntry;
                }
                else
                {
                    m_menuEntries = new MenuEntry[1, 5];
                    m_menuEntries[0, 0] = powerLogMenuEntry;
                    m_menuEntries[0, 1] = mapMenuEntry;
                    m_menuEntries[0, 2] = optionsMenuEntry;
                    m_menuEntries[0, 3] = helpMenuEntry;
                    m_menuEntries[0, 4] = quitGameMenuEntry;
                }

                float top = m_short ? 0.332f : 0.332f;
                for (int i = 0; i < m_menuEntries.GetLength(1); ++i)
                {
                    // Entries share a left edge at 35 percent of the width and step down 8.6
                    // percent of the height from 33.2 percent; at 720 high the sixth lands near y
                    // 549.
                    m_menuEntries[0, i].NewPosition(new Vector2((float)vW * 0.35f, vH * top + vH * 0.086f * i));
                }
            }
            // Restores the full ratio for the gears and window after the buttons are set up.
            ratio /= 0.8f;

            // Create the gear Menu Items
            {
                int height = (int)((float)vH * 0.235f);
                // Both sides come from the height, so the gear stays square.
                int width = (int)((float)vH * 0.235f);
                m_menuItems.Add(new MenuItem("" , ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Cog1") , height , width , ratio , Color.Black));
                m_menuItems[(int)Items.GEAR_1].CenterOrigin();
            }
            {
                int height = (int)((float)vH * 0.38f);
                int width = (int)((float)vH * 0.38f);
                m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Cog2"), height, width, ratio, Color.Black));
                m_menuItems[(int)Items.GEAR_2].CenterOrigin();
            }
            // The short form's shorter window moves both gears up by 5 percent of the height.
            if (m_short)
            {
                m_menuItems[(int)Items.GEAR_1].NewPosition(new Vector2((float)vW * 0.628f, vH * 0.812f));
                m_menuItems[(int)Items.GEAR_2].NewPosition(new Vector2((float)vW * 0.768f, vH * 0.712f));
            }
            else
            {
                m_menuItems[(int)Items.GEAR_1].NewPosition(new Vector2((float)vW * 0.628f, vH * 0.862f));
                m_menuItems[(int)Items.GEAR_2].NewPosition(new Vector2((float)vW * 0.768f, vH * 0.762f));
            }

            // Create the window Menu Item

            int windowHeight, windowWidth;
            Texture2D windowBase;

            if (!m_short)
            {
                windowHeight = (int)((float)vH * .7f);
                windowWidth = (int)((float)vW * .731f);
                windowBase = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/BasePause");
            }
            else
            {
                // Same width as the full window but about one entry step (0.086 of the height)
                // shorter.
                windowHeight = (int)((float)vH * .617f);
                windowWidth = (int)((float)vW * .731f);
                windowBase = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/BasePauseSmall");
            }

            MenuItem windowItem = new MenuItem("" , windowBase ,
                windowHeight, windowWidth, ratio, titleColor);
            // Both window forms share this top-left corner, so only the bottom edge differs
            // between them.
            windowItem.NewPosition(new Vector2((float)vW * .137f, vH * .188f));
            m_menuItems.Add(windowItem);
            
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Opposite directions at different rates, scaled by elapsed seconds.
            m_menuItems[(int)Items.GEAR_1].Rotation -= deltaTime * 0.32f;
            m_menuItems[(int)Items.GEAR_2].Rotation += deltaTime * 0.20f;
        }

        /// <summary>
        /// Handles user input. ESC Key to un-pause the game
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            // Pressing pause while this popup is up cancels it. With no controlling player,
            // PlayerIndex.Two is passed.
            if (input.IsPauseGame(ControllingPlayer))
            {
				OnCancel((ControllingPlayer.HasValue) ? (PlayerIndex)ControllingPlayer : PlayerIndex.Two);
            }
        }


        /// <summary>
        /// Event handler for when the Power Log menu entry is selected.
        /// </summary>
        private void PowerLogSelected(object sender, PlayerIndexEventArgs e)
        {
            // Skips opening the power log while any screen is still exiting.
            if(! ScreenManager.IsAScreenExiting())
                ScreenManager.AddScreen(new PowerLogScreen(), e.PlayerIndex);
        }

        private void MapSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new MapScreen(), e.PlayerIndex);
        }

        private void OptionsSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionScreen(), e.PlayerIndex);
        }

        private void HelpSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new HelpScreen(), e.PlayerIndex);
        }


        /// <summary>
        /// Event handler for when the Quit Game menu entry is selected.
        /// </summary>
        private void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Ignored once this screen is exiting, so no confirmation box is raised during the
            // close.
            if (!IsExiting)
            {
                // Pop up a Message Box asking the player if they really want to quit and give them options
                string message;
                // The two forms show different confirmation texts.
                if (!m_short)
                    message = LanguageXML.Strings[92];
                else
                    message = LanguageXML.Strings[93];
                MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen(message, true , 1, "Textures/Menus/MessageBoxImages/ReturnMainMenu");

                confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

                ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
            }
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to quit" message box. This uses the loading screen to
        /// transition from the game back to the main menu screen.
        /// </summary>
        private void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {

            // When a game object exists, it handles the return to the menu. Otherwise the loading
            // screen is asked to bring up a new main menu.
            if (Global.Game != null)
            {
                Global.Game.ReturnToMenu();
            }
            else
            {
                LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new MainMenuScreen());
            }

            // The pause popup is closed afterwards only when a controlling player is set.
            if (ControllingPlayer != null)
                OnCancel((ControllingPlayer).HasValue ? (PlayerIndex)ControllingPlayer : PlayerIndex.One);
        }


        /// <summary>
        /// Event handler for when the Return to Village menu entry is selected.
        /// </summary>
        private void VillageEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (!IsExiting)
            {
                // Pop up a Message Box asking the player if they really want to return to the village
                string message = LanguageXML.Strings[90];
                MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen(message, true , 1, "Textures/Menus/MessageBoxImages/ReturnVillage");

                confirmQuitMessageBox.Accepted += VillageMessageBoxAccepted;

                ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
            }
        }

        private void VillageMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Requires Global.Game to be set. The popup is then cancelled for the game's
            // controlling player, or for PlayerIndex.One when it has none.
            Global.Game.ReturnToVillage();

            OnCancel((Global.Game.ControllingPlayer).HasValue ? (PlayerIndex)Global.Game.ControllingPlayer : PlayerIndex.One);
        }
    }
}
