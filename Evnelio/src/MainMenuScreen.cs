/*
 * Builds and runs the game's first menu. On load it restores language, volumes, flags and key
 * bindings from a saved options file when one exists; otherwise it picks French or English from
 * the system culture. It then creates six buttons and places the logo, the glows and the gear
 * sprites at fractions of the viewport size. Each frame Update pulses two glow alphas, turns four
 * gears and refreshes the armory label for trial mode. Draw adds the glows on top of the base
 * drawing, and the selection handlers push other screens onto the ScreenManager or exit after a
 * confirmation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Globalization;
using System.IO;

namespace Evnelio
{
	#region MainMenuScreen
	/// <summary>
	/// The main menu screen is the first thing displayed when the game starts up.
	/// </summary>
    class MainMenuScreen : MenuScreen
    {

        #region Variables

        // Visual Items
        protected enum Items
        {
            /// <summary>
            /// These values index m_menuItems, so the Add calls in LoadContent must follow this
            /// order: main gear, logo, gear 1, gear 2, gear 3, gear base.
            /// </summary>
            GEAR_MAIN = 0,
            WINDOW,
            GEAR_1,
            GEAR_2,
            GEAR_3,
            GEARS_BG,
            END,
        }
        /// <summary>
        /// The logo glow is kept outside m_menuItems so Draw can render it in its own additive pass
        /// with a pulsing alpha.
        /// </summary>
        protected MenuItem m_brandGlow;
        /// <summary>
        /// Moves between about 0 and 1. The direction flips only after a bound is crossed, so the
        /// value can overshoot by one frame's step.
        /// </summary>
        protected float m_brandGlowAlpha;
        protected bool m_brandGlowAlphaUp = true;

        /// <summary>
        /// This glow has the same size and position as the GEARS_BG sprite and pulses faster than
        /// the logo glow.
        /// </summary>
        protected MenuItem m_gearBgGlow;
        protected float m_gearBgGlowAlpha;
        protected bool m_gearBgGlowAlphaUp = true; 

        #endregion

        #region Initialization
		/// <summary>
		/// Constructor fills in the menu contents.
		/// </summary>
        public MainMenuScreen()
            : base("")
        {
        }

        /// <summary>
        /// Loads the game depending on language set.
        /// </summary>
        public override void LoadContent()
        {
            #region Language Setting
            EasyStorage.IAsyncSaveDevice saveDevice;
            string containerName; string fileName;
            EasyStorage.FileAction loadAction = null;
            // ScreenManager is given this screen's controlling player, which may be null to accept
            // input from any player.
            base.LoadContent();
            ScreenManager.ControllingPlayer = ControllingPlayer;

            try
            {
                // Stored options are read only when the save device is ready and the options file
                // exists. Otherwise the language comes from the system culture.
                if (Global.SaveDevice.IsReady &&
                    Global.SaveDevice.FileExists(Global.containerName, Global.fileName_options))
                {
                    saveDevice = Global.SaveDevice;
                    containerName = Global.containerName;
                    fileName = Global.fileName_options;

                    if (loadAction == null)
                        loadAction = delegate(Stream stream)
                        {
                            // The file holds one value per line in a fixed order: language as an
                            // integer enum value, music volume, sound volume, three booleans, then
                            // one integer Keys value for each key-control slot. Any stored file
                            // must list them the same way.
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                ScreenManager.LoadLanguage(
                                    (ScreenManager.AvailableLanguages)int.Parse(reader.ReadLine()));
                                // Invariant culture means a value such as "0.5" parses the same
                                // whatever decimal separator the system culture uses.
                                Global.MusicVolume = float.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                                MediaPlayer.Volume = Global.MusicVolume;
                                
                                Global.SoundVolume = float.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                                Global.MusicPopupOn = bool.Parse(reader.ReadLine());
                                Global.AvatarMode = bool.Parse(reader.ReadLine());
                                // This flag chooses the menu background further down in this
                                // method.
                                Global.QuestManager.DefeatedGoldManticore = bool.Parse(reader.ReadLine());

                                for (int j = 0; j < ScreenManager.input.KeyControls.Length; j++)
                                {
                                    // A missing or malformed line makes a Parse call throw. Values
                                    // assigned before it stay set.
                                    ScreenManager.input.KeyControls[j] = (Keys)int.Parse(reader.ReadLine());
                                }
                            }
                        };
                    saveDevice.Load(containerName, fileName, loadAction);
                }
                else
                {
                    // language loaded automatically at start of game if no options detected
                    string lang = CultureInfo.CurrentCulture.EnglishName;
                    // Lowercasing lets a culture name such as "French (Canada)" match the "french"
                    // check below.
                    lang = lang.ToLower();

                    //if more supported languages are added, this must be extended
                    if (lang.Contains("french") == true)
                    {
                        ScreenManager.LoadLanguage(ScreenManager.AvailableLanguages.FRENCH);
                    }
                    else
                    {
                        ScreenManager.LoadLanguage(ScreenManager.AvailableLanguages.ENGLISH);
                    }
                }

            }
            catch //to catch all exceptions
            {
                //on error load the game in English for safety's sake.
                ScreenManager.LoadLanguage(
                   ScreenManager.AvailableLanguages.ENGLISH);
            } 
            #endregion

            // This runs after the options block, so the background choice below sees the
            // DefeatedGoldManticore value read from the file. Without a file the flag keeps the
            // value it already had.
            Global.QuestManager.LoadContent(ScreenManager.Game.Content);

            ((EvnelioGame)ScreenManager.Game).PlaySong(EvnelioGame.Music.MENU);
            
            if(!Global.QuestManager.DefeatedGoldManticore)
                m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/MenuBackground720p");
            else
                m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/StartScreenManticore");
            Texture2D blank = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Blank");
            Texture2D selector = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/TitlePauseSelector");
            int screenHeight = ScreenManager.GraphicsDevice.Viewport.Height;
            int screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;
            
            // Button sizes are fractions of the viewport. At 1280x720 the height is (int)31.68 =
            // 31 and the width is (int)250.88 = 250, and scale is 1280/1920 ≈ 0.667.
            int height = (int)(screenHeight * 0.044f);
            int width = (int)(screenWidth * 0.196f);

            float scale = (float)screenWidth / 1920.0f;

            // A gold tint is shared by the buttons and both glows.
            Color color = new Color(255, 211, 0);

            // Create our menu entries.
            MenuEntry playGameMenuEntry = new MenuButton(LanguageXML.Strings[9], blank, selector, height, width, scale, color);
            // The armory label is set here and again every frame in Update, so it follows changes
            // to trial mode.
            MenuEntry armory = new MenuButton(LanguageXML.Strings[10],
                blank, selector, height, width, scale, color);
            MenuEntry optionsMenuEntry = new MenuButton(LanguageXML.Strings[13], blank, selector, height, width, scale, color);
            MenuEntry helpMenuEntry = new MenuButton(LanguageXML.Strings[14], blank, selector, height, width, scale, color);
            MenuEntry creditsMenuEntry = new MenuButton(LanguageXML.Strings[15], blank, selector, height, width, scale, color);
            MenuEntry exitMenuEntry = new MenuButton(LanguageXML.Strings[16], blank, selector, height, width, scale, color);

            if (Guide.IsTrialMode)
            {
                armory.Text = LanguageXML.Strings[11];
            }

            // Hook up menu event handlers.
            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            armory.Selected += ArmorySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            helpMenuEntry.Selected += HelpSelected;
            creditsMenuEntry.Selected += CreditsSelected;
            // The exit entry opens the confirmation dialog in OnCancel. Cancel input in
            // HandleInput resets to the start instead.
            exitMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            m_menuEntries = new MenuEntry[1, 6];
            m_menuEntries[0, 0] = playGameMenuEntry;
            m_menuEntries[0, 1] = armory;
            m_menuEntries[0, 2] = optionsMenuEntry;
            m_menuEntries[0, 3] = helpMenuEntry;
            m_menuEntries[0, 4] = creditsMenuEntry;
            m_menuEntries[0, 5] = exitMenuEntry;

            for (int i = 0; i < m_menuEntries.GetLength(1); i++)
            {
                // Entries stack downward from 40.8% of the height in steps of 7.1%. At 720 pixels
                // the first sits at y = 293.76 and the sixth at 293.76 + 5 × 51.12 = 549.36, all
                // at x = 294.4 when the width is 1280.
                m_menuEntries[0, i].NewPosition(new Vector2(screenWidth * 0.23f,
                    (screenHeight * 0.408f) + (screenHeight * 0.071f) * i));
            }

            float x;
            float y;

            height = (int)(screenHeight * 0.888f);
            width = (int)(screenWidth * 0.543f);
            Texture2D brand = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/BaseTitle");
            MenuItem logo = new MenuItem("", brand, height, width, scale, Color.White);

            if (Global.IsWideScreen)
            {
                x = screenWidth * 0.072f;
                y = screenHeight * 0.055f;
            }
            else
            {
                x = screenWidth * 0.072f;
                y = screenHeight * 0.055f;
            }

            logo.NewPosition(new Vector2(x, y));

            Texture2D brandGlow = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/BaseTitleGlow");
            // The glow uses the logo's size and position so it lies exactly over it, tinted gold.
            m_brandGlow = new MenuItem("", brandGlow, height, width, scale, color);
            m_brandGlow.NewPosition(new Vector2(x, y));

            height = (int)(screenHeight * 0.406f);
            // This width comes from the screen height, as do all gear sizes below, so the gear art
            // keeps its proportions at any aspect ratio.
            width = (int)(screenHeight * 0.595f);
            Texture2D gearBgGlow = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/CogBaseGlow");
            m_gearBgGlow = new MenuItem("", gearBgGlow, height, width, scale, color);

            height = (int)(screenHeight * 0.4f);
            width = (int)(screenHeight * 0.4f);
            brand = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Cog1");
            // Cog1 is used twice, here for the main gear and again at a smaller size for gear 1.
            // CenterOrigin makes each gear turn about its middle.
            m_menuItems.Add(new MenuItem("", brand, height, width, scale, Color.Black));
            m_menuItems[(int)Items.GEAR_MAIN].CenterOrigin();

            m_menuItems.Add(logo);

            height = (int)(screenHeight * 0.235f);
            width = (int)(screenHeight * 0.235f);
            m_menuItems.Add(new MenuItem("", brand, height, width, scale, Color.Black));
            m_menuItems[(int)Items.GEAR_1].CenterOrigin();

            height = (int)(screenHeight * 0.38f);
            width = (int)(screenHeight * 0.38f);
            brand = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Cog2");
            m_menuItems.Add(new MenuItem("", brand, height, width, scale, Color.Black));
            m_menuItems[(int)Items.GEAR_2].CenterOrigin();

            height = (int)(screenHeight * 0.244f);
            width = (int)(screenHeight * 0.244f);
            brand = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Cog3");
            m_menuItems.Add(new MenuItem("", brand, height, width, scale, Color.Black));
            m_menuItems[(int)Items.GEAR_3].CenterOrigin();

            height = (int)(screenHeight * 0.406f);
            width = (int)(screenHeight * 0.595f);

            brand = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/CogBase");
            // The gear base gets no CenterOrigin and is never rotated in Update.
            m_menuItems.Add(new MenuItem("", brand, height, width, scale, Color.Black));

            // Only gears 1 to 3 and the gear base shift horizontally between the two layouts. The
            // main gear keeps the same spot in both.
            if (Global.IsWideScreen)
            {    
                m_menuItems[(int)Items.GEAR_MAIN].NewPosition(new Vector2(screenWidth * 0.488f,
                    screenHeight * 0.789f));
                m_menuItems[(int)Items.GEAR_2].NewPosition(new Vector2(screenWidth * 0.748f,
                    screenHeight * 0.932f));
                m_menuItems[(int)Items.GEAR_3].NewPosition(new Vector2(screenWidth * 0.888f,
                    screenHeight * 0.832f));
                m_menuItems[(int)Items.GEAR_1].NewPosition(new Vector2(screenWidth * 0.984f,
                    screenHeight * 0.622f));
                m_menuItems[(int)Items.GEARS_BG].NewPosition(new Vector2(screenWidth * 0.666f,
                    screenHeight * 0.598f));
            }
            else
            {
                m_menuItems[(int)Items.GEAR_MAIN].NewPosition(new Vector2(screenWidth * 0.488f,
                    screenHeight * 0.789f));
                m_menuItems[(int)Items.GEAR_2].NewPosition(new Vector2(screenWidth * 0.655f,
                    screenHeight * 0.932f));
                m_menuItems[(int)Items.GEAR_3].NewPosition(new Vector2(screenWidth * 0.851f,
                    screenHeight * 0.832f));
                m_menuItems[(int)Items.GEAR_1].NewPosition(new Vector2(screenWidth * 0.979f,
                    screenHeight * 0.622f));
                m_menuItems[(int)Items.GEARS_BG].NewPosition(new Vector2(screenWidth * 0.554f,
                    screenHeight * 0.596f));
            }
            
            // This copy must follow the position branches, so the base glow sits on the base's
            // final position.
            m_gearBgGlow.NewPosition(m_menuItems[(int)Items.GEARS_BG].Position);


            ScreenManager.ShowCursor = true;
        }
        #endregion

        #region Update and Handle Input

        /// <summary>
        /// Updates the main menu contents.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base update runs first, then this screen's animations, which scale with elapsed
            // time so their speed does not depend on frame rate.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // menu item changes
            m_brandGlowAlpha += (m_brandGlowAlphaUp ? time : -time) * 0.6f;
            if (m_brandGlowAlpha >= 1f)
            {
                m_brandGlowAlphaUp = false;
            }
            else if (m_brandGlowAlpha <= 0f)
            {
                m_brandGlowAlphaUp = true;
            }

            // At a rate of 1 per second, this glow completes a full cycle in about 2 seconds.
            m_gearBgGlowAlpha += (m_gearBgGlowAlphaUp ? time : -time) * 1f;
            if (m_gearBgGlowAlpha >= 1f)
            {
                m_gearBgGlowAlphaUp = false;
            }
            else if (m_gearBgGlowAlpha <= 0f)
            {
                m_gearBgGlowAlphaUp = true;
            }

            m_menuItems[(int)Items.GEAR_MAIN].Rotation += time * 0.18f;
            m_menuItems[(int)Items.GEAR_2].Rotation += time * 0.32f;
            // Gear 3 turns the opposite way from the others, while gears 1 and 2 share a rate.
            m_menuItems[(int)Items.GEAR_3].Rotation -= time * 0.2f;
            m_menuItems[(int)Items.GEAR_1].Rotation += time * 0.32f;

            // Re-reading trial mode every frame updates the label as soon as the game leaves trial
            // mode.
            m_menuEntries[0, 1].Text = (Guide.IsTrialMode) ? LanguageXML.Strings[11] : LanguageXML.Strings[10];
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Move to the previous menu entry?
            if (input.IsMenuUp(ControllingPlayer))
            {
                // Navigation is ignored until LoadContent has built the entries.
                if (m_menuEntries != null)
                {
                    // Moving up from row 0 gives -1, which wraps to 5 with six entries. The
                    // navigation call is made before the wrap on each move.
                    m_selectedEntry.Y--;
                    ScreenManager.Navigated();
                    if (m_selectedEntry.Y < 0)
                        m_selectedEntry.Y = m_menuEntries.GetLength(1) - 1;
                }
            }

            // Move to the next menu entry?
            if (input.IsMenuDown(ControllingPlayer))
            {
                if (m_menuEntries != null)
                {
                    // Moving down from row 5 gives 6, which wraps to 0.
                    m_selectedEntry.Y++;
                    ScreenManager.Navigated();
                    if (m_selectedEntry.Y >= m_menuEntries.GetLength(1))
                        m_selectedEntry.Y = 0;
                }
            }

            PlayerIndex playerIndex;

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Keyboard or gamepad selects always count, but a left click counts only while the
                // pointer is over an entry.
                if (!input.IsMouseButtonClicked(MouseButtons.LEFT_BUTTON) || m_mouseHovering)
                {
                    // OnSelectEntry gets the player who actually gave the input, so the chosen
                    // handler can pass that player on.
                    OnSelectEntry((int)m_selectedEntry.X, (int)m_selectedEntry.Y, playerIndex);
                }
            }
            // same as "pressing b"
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ((EvnelioGame)Global.ScreenManager.Game).ResetToStart();
            } 
        }

        #endregion

        #region Draw

        /// <summary>
        /// The base draw renders the entries and sprites. The glows are then added on top in a
        /// separate additive batch.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            GraphicsDevice graphics = ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // With additive blending the glow textures brighten what lies beneath them instead of
            // covering it.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            //draw bg glows
            m_brandGlow.Draw(ScreenManager, gameTime, TransitionAlpha * m_brandGlowAlpha);
            // Multiplying by TransitionAlpha makes the glows fade in and out with the screen's
            // transitions as well as pulsing.
            m_gearBgGlow.Draw(ScreenManager, gameTime, TransitionAlpha * m_gearBgGlowAlpha);
            
            spriteBatch.End();
        }
        #endregion

        #region Handle Selection Events

        /// <summary>
		/// Event handler for when the Play Game menu entry is selected.
		/// </summary>
		void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
            //insert load game screen
            ScreenManager.AddScreen(new SaveSelectScreen(), e.PlayerIndex);
		}

        /// <summary>
        /// Event handler for when the Armory menu entry is selected.
        /// </summary>
        void ArmorySelected(object sender, PlayerIndexEventArgs e)
        {
            // A full game opens the armory, but the screen is not added while another screen is
            // exiting.
            if (!Guide.IsTrialMode)
            {
                if (!ScreenManager.IsAScreenExiting())
                {
                    ScreenManager.AddScreen(new ArmoryScreen(), e.PlayerIndex);
                }
            }
            else
            {
                // When no controlling player is set, player one is used for the marketplace call
                // and for any message box.
                PlayerIndex i = (ControllingPlayer.HasValue) ? (PlayerIndex)ControllingPlayer : PlayerIndex.One;
                try
                {
                    // A GamerPrivilegeException from this call shows a message box instead of the
                    // marketplace. Other exceptions are not caught here.
                    Guide.ShowMarketplace(i);
                }
                catch (GamerPrivilegeException)
                {
                    string message = LanguageXML.Strings[12];//"Unable to go to the catalog because one of your profiles is logged in as a Guest.\nPlease sign in as a Silver or Gold player to view to catalog.";

                    MessageBoxScreen confirmMessageBox = new MessageBoxScreen(message, false, 0, "");

                    ScreenManager.AddScreen(confirmMessageBox, i);
                }
            }
        }

        /// <summary>
		/// Event handler for when the Options menu entry is selected.
		/// </summary>
		void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
            // Options open as a new screen on top of this one for the selecting player.
            ScreenManager.AddScreen(new OptionScreen(true), e.PlayerIndex);
		}

        /// <summary>
        /// Event handler for when the Help menu entry is selected.
        /// </summary>
        void HelpSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new HelpScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Credits menu entry is selected.
        /// </summary>
        void CreditsSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new CreditsScreen(), e.PlayerIndex);
        }

		/// <summary>
		/// When the user cancels the main menu, ask if they want to exit the sample.
		/// </summary>
		protected override void OnCancel(PlayerIndex playerIndex)
		{
			// Strings[17] holds the exit prompt, which is shown in a box with a confirm choice and
			// an image.
			string message = LanguageXML.Strings[17];
            
			MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message, true, 1, "Textures/Menus/MessageBoxImages/ReturnMainMenu");
            
			// Only accepting the box exits. Declining leaves the main menu as it was.
			confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;
            
			ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
		}

        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // This ends the whole game, not just this screen.
            ScreenManager.Game.Exit();
        }
        #endregion
    }
    #endregion
}
