/*
 * Builds a control-rebinding screen laid out as a grid of 4 columns by 7 rows. Columns 0 and 2
 * show keyboard bindings and columns 1 and 3 show pad bindings. Rows 0–6 of columns 0 and 1 map to
 * controls 0–6, and rows 0–5 of columns 2 and 3 map to controls from JUMP onward. Selecting a
 * binding cell raises ControlSelected, which turns on keyboard or pad capture. While capture is
 * on, Update skips the base menu update and HandleInput waits for the next key or button and
 * writes it into the InputState binding arrays. A popup fades with m_assignBoxLerp during capture,
 * and cell [2,6] restores the default bindings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Evnelio
{
    class ControlsScreen : MenuScreen
    {
        /// <summary>
        /// Values index KeyControls and DIButtonControls; the second column pair starts at JUMP.
        /// </summary>
        protected enum Items
        {
            LEFT,
            RIGHT,
            MENU_UP,
            MENU_DOWN,
            QUICK,
            HEAVY,
            DASH,
            /// <summary>
            /// JUMP is 7, the offset added to rows of columns 2 and 3, so row 0 there is JUMP and
            /// row 5 is MENU_CANCEL.
            /// </summary>
            JUMP,
            BLOCK,
            PAUSE,
            MAP,
            MENU_ACCEPT,
            MENU_CANCEL,
            COUNT,
        }

        /// <summary>
        /// Set while the next keyboard press is captured for a column 0 or 2 cell. It is never set
        /// at the same time as m_assignModePad, because ControlSelected only runs from normal menu
        /// input, which is skipped during capture.
        /// </summary>
        private bool m_assignMode;
        private bool m_assignModePad;
        private MenuItem m_assignBox;
        private MenuItem m_assignBoxText;
        /// <summary>
        /// Popup opacity factor, raised or lowered by 4 per second in Update, so a full fade takes
        /// about 0.25 s. It is not clamped, so it can end up to one frame's step beyond 0 or 1.
        /// </summary>
        private float m_assignBoxLerp;

        public ControlsScreen()
            : base("Controls Screen")
        { }

        public override void LoadContent()
        {
            base.LoadContent();

            m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/BaseControls");

            int windowH = ScreenManager.GraphicsDevice.Viewport.Height;
            int windowW = ScreenManager.GraphicsDevice.Viewport.Width;

            int boxH = windowH;
            int boxW = windowW;

            // Scales text to the viewport width relative to 1920 pixels; for example, a
            // 960-pixel-wide viewport gives 0.5.
            float fontScale = windowW;
            fontScale /= 1920f;

            Color titleColor = new Color(255, 211, 0);

            MenuTitle = LanguageXML.Strings[27];
            m_titlePosition = new Vector2(windowW * 0.5f, windowH * 0.065f);
            m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle) * 0.5f;
            m_titleColor = titleColor;
            m_titleScale = fontScale * 0.9f;

            // Indexed [column, row]; m_selectedEntry.X is the column and m_selectedEntry.Y is the
            // row.
            m_menuEntries = new MenuEntry[4, 7];

            Texture2D tex = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Blank");
            Texture2D glow = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ControlButtonGlow");
            boxH = (int)(windowH * 0.112f);
            boxW = (int)(windowW * 0.118f);

            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 7; i++)
                {
                    // Every cell starts with the same text; cells that have a binding get their
                    // real text just below.
                    m_menuEntries[j, i] = new MenuButton("TelvaVo.",
                        tex, glow, boxH, boxW, fontScale * 0.6f, titleColor);

                    // Columns 0 and 1 sit at 21.3% and 33.6% of the width, and columns 2 and 3 at
                    // 64.3% and 76.6%. Rows step by 8.72% of the height from 18%, so on a
                    // 1080-pixel screen row 6 is at about y = 759.
                    m_menuEntries[j, i].NewPosition(new Vector2(
                        (int)(j < 2 ? windowW * 0.213f + windowW * 0.123f * j : windowW * 0.643f + windowW * 0.123f * (j - 2)),
                        windowH * 0.180f + windowH * 0.0872f * i)
                        );

                    // Excludes [2,6] and [3,6], which have no control behind them. [2,6] becomes
                    // the defaults button below, and [3,6] gets no Selected handler and keeps its
                    // initial text.
                    if(j < 2 || i < 6)
                    {
                        m_menuEntries[j, i].Selected += ControlSelected;
                        if (j == 0)
                        {
                            m_menuEntries[j, i].Text = ScreenManager.input.KeyControls[i].ToString();
                        }
                        else if (j == 1)
                        {
                            // With an Xbox controller the Buttons enum name is shown; otherwise
                            // GetPCPadName supplies a label for the bound button.
                            if (ScreenManager.input.XBoxController)
                                m_menuEntries[j, i].Text = ScreenManager.input.DIButtonControls[i].ToString();
                            else
                                m_menuEntries[j, i].Text = ScreenManager.input.GetPCPadName(ScreenManager.input.DIButtonControls[i]);
                        }
                        else if (j == 2 && i < 6)
                        {
                            // Row i maps to control i + 7, so row 0 shows JUMP and row 5 shows
                            // MENU_CANCEL.
                            m_menuEntries[j, i].Text = ScreenManager.input.KeyControls[i + (int)Items.JUMP].ToString();
                        }
                        else if (j == 3 && i < 6)
                        {
                            if (ScreenManager.input.XBoxController)
                                m_menuEntries[j, i].Text = ScreenManager.input.DIButtonControls[i + (int)Items.JUMP].ToString();
                            else
                                m_menuEntries[j, i].Text = ScreenManager.input.GetPCPadName(ScreenManager.input.DIButtonControls[i + (int)Items.JUMP]);
                        }
                    }
                }
            }
            m_menuEntries[2, 6].Text = LanguageXML.Strings[41];
            m_menuEntries[2, 6].Selected += new EventHandler<PlayerIndexEventArgs>(DefaultsSelected);

            boxH = (int)(windowH * 0.054f);
            boxW = (int)(windowW * 0.132f);

            // Thirteen labels, taken from strings 28 to 40, one per control in Items order. The
            // first seven fill the left label column, and the other six fill the right one,
            // restarting at row 0.
            for(int i = 0; i <= 12; i++)
            {
                m_menuItems.Add(new MenuItem(LanguageXML.Strings[28+i], null, boxH, boxW, fontScale * 0.6f, Color.Black));

                m_menuItems[i].NewPosition(new Vector2(
                    (int)(i < 7 ? windowW * 0.087f : windowW * 0.507f),
                    windowH * 0.216f + windowH * 0.087f * ((i < 7) ? i : i - 7))
                    );
                m_menuItems[i].TextCentered = false;
            }

            boxH = (int)(windowH * 0.37f);
            boxW = (int)(windowW * 0.388f);
            
            // Centered pop-up shown during capture; Draw scales its opacity by m_assignBoxLerp.
            m_assignBox = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/BasePopUp"),
                boxH, boxW, fontScale * 0.6f, titleColor);
            m_assignBox.CenterOrigin();
            m_assignBox.NewPosition(new Vector2(windowW * 0.5f, windowH * 0.5f));

            // Starts with prompt 42; ControlSelected switches it to prompt 43 for the MENU_ACCEPT
            // and MENU_CANCEL keyboard cells.
            m_assignBoxText = new MenuItem(LanguageXML.Strings[42], null, boxH, boxW, fontScale * 0.6f, titleColor);
            m_assignBoxText.NewPosition(new Vector2(windowW * 0.5f, windowH * 0.4f));
        }

        public override void Update(GameTime gameTime,
                                                bool otherScreenHasFocus,
                                                bool coveredByOtherScreen)
        {
            // During capture the base menu update does not run, so the rest of the menu stays
            // still until capture ends.
            if(!m_assignMode && !m_assignModePad)
            {
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            }
            // Fades the popup in while either capture mode is on and out otherwise.
            if(m_assignMode || m_assignModePad)
            {
                if(m_assignBoxLerp < 1f)
                {
                    m_assignBoxLerp += (float)gameTime.ElapsedGameTime.TotalSeconds * 4f;
                }
            }
            else if(m_assignBoxLerp > 0f)
            {
                m_assignBoxLerp -= (float)gameTime.ElapsedGameTime.TotalSeconds * 4f;
            }
        }


        public override void HandleInput(InputState input)
        {
            // Normal grid navigation only runs outside capture; during capture the next input goes
            // to binding instead.
            if(!m_assignMode && !m_assignModePad)
            {
                if (input.IsMenuUp(ControllingPlayer) && m_menuEntries != null)
                {
                    m_selectedEntry.Y--;
                    ScreenManager.Navigated();

                    // Moving up from row 0 wraps to row 6, and moving down from row 6 wraps to row
                    // 0.
                    if (m_selectedEntry.Y < 0)
                        m_selectedEntry.Y = m_menuEntries.GetLength(1) - 1;
                }

                if (input.IsMenuDown(ControllingPlayer) && m_menuEntries != null)
                {
                    m_selectedEntry.Y++;
                    ScreenManager.Navigated();

                    if (m_selectedEntry.Y >= m_menuEntries.GetLength(1))
                        m_selectedEntry.Y = 0;
                }

                PlayerIndex playerIndex;

                // Accept or cancel the menu?  We pass in our ControllingPlayer, which may
                // either be null (to accept input from any player) or a specific index.
                // If we pass a null controlling player, the InputState helper returns to
                // us which player actually provided the input.  We pass that through to
                // OnSelectEntry and OnCancel, so they can tell which player triggered them.
                if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
                {
                    // A select caused by a left mouse click only counts while m_mouseHovering is
                    // set; selects from keys or pad buttons always pass.
                    if(!input.IsMouseButtonClicked(MouseButtons.LEFT_BUTTON) || m_mouseHovering)
                        OnSelectEntry((int)m_selectedEntry.X, (int)m_selectedEntry.Y, playerIndex);
                }
                else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
                {
                    OnCancel(playerIndex);
                }

                // Left and right wrap across the four columns; for example, left from column 0
                // goes to column 3.
                if (input.IsMenuLeft(ControllingPlayer) && m_menuEntries != null)
                {
                    m_selectedEntry.X--;
                    ScreenManager.Navigated();

                    if (m_selectedEntry.X < 0)
                        m_selectedEntry.X = m_menuEntries.GetLength(0) - 1;
                }

                if (input.IsMenuRight(ControllingPlayer) && m_menuEntries != null)
                {
                    m_selectedEntry.X++;
                    ScreenManager.Navigated();

                    if (m_selectedEntry.X >= m_menuEntries.GetLength(0))
                        m_selectedEntry.X = 0;
                }
            }
            else
            {
                if (m_assignMode)
                {
                    // Returns ANY_DEFAULT_KEY when nothing new was pressed, so capture waits
                    // across frames until a key arrives.
                    Keys key = input.IsAnyNewKeyPress(ControllingPlayer);
                    
                    if (key != input.ANY_DEFAULT_KEY)
                    {
                        // Escape can only be bound to cell [2,2], which is PAUSE (7 + 2). On any
                        // other cell, Escape ends capture without changing the binding.
                        if(key != Keys.Escape || (m_selectedEntry.X == 2 && m_selectedEntry.Y == 2))
                        {
                            // Column 0 uses the row as the control index and column 2 adds JUMP,
                            // so [2,3] maps to control 10 (MAP).
                            int controlSelect = 0;
                            if (m_selectedEntry.X == 0)
                                controlSelect = (int)m_selectedEntry.Y;
                            else if (m_selectedEntry.X == 2 && m_selectedEntry.Y < 6)
                                controlSelect = (int)m_selectedEntry.Y + (int)Items.JUMP;

                            // Rows 4 and 5 of column 2 (MENU_ACCEPT and MENU_CANCEL) keep their
                            // keyboard bindings. A key press there only ends capture, which
                            // matches the separate prompt ControlSelected shows for those rows.
                            if(!(m_selectedEntry.X == 2 && m_selectedEntry.Y > 3))
                            {
                                m_menuEntries[(int)m_selectedEntry.X, (int)m_selectedEntry.Y].Text = key.ToString();
                                input.KeyControls[controlSelect] = key;
                            }
                        }
                        // Any new key press ends keyboard capture, whether or not it was stored.
                        m_assignMode = false;
                    }
                }
                else
                {
                    Buttons button;
                    bool xBox;
                    PlayerIndex playerIndex;
                    int diButtonIndex;

                    // Escape is read alongside the button press so the player can leave pad
                    // capture without binding anything.
                    Keys escKey = input.IsAnyNewKeyPress(ControllingPlayer);
                    button = input.IsAnyNewButtonPress(ControllingPlayer, out xBox, out playerIndex, out diButtonIndex);

                    if (button != input.ANY_DEFAULT_BUTTON)
                    {
                        // Same mapping as the keyboard path, using columns 1 and 3.
                        int controlSelect = 0;
                        if (m_selectedEntry.X == 1)
                            controlSelect = (int)m_selectedEntry.Y;
                        else if (m_selectedEntry.X == 3 && m_selectedEntry.Y < 6)
                            controlSelect = (int)m_selectedEntry.Y + (int)Items.JUMP;

                        // xBox tells whether the press came from an Xbox pad, which picks either
                        // the Buttons name or the DIButtonNames entry at diButtonIndex.
                        if(xBox)
                            m_menuEntries[(int)m_selectedEntry.X, (int)m_selectedEntry.Y].Text = button.ToString();
                        else
                            m_menuEntries[(int)m_selectedEntry.X, (int)m_selectedEntry.Y].Text = input.DIButtonNames[diButtonIndex];

                        // Unlike keyboard capture, pad capture rebinds every row, including
                        // MENU_ACCEPT and MENU_CANCEL.
                        input.DIButtonControls[controlSelect] = button;
                        m_assignModePad = false;
                    }

                    // If a button and Escape arrive in the same frame, the button is stored first
                    // and then capture ends.
                    if(escKey == Keys.Escape)
                    {
                        m_assignModePad = false;
                    }
                }
            }
        }


        public override void Draw(GameTime gameTime)
        {
            // The base screen is drawn first so the popup appears on top of the grid.
            base.Draw(gameTime);

            GraphicsDevice device = ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();

            // Drawn every frame; when m_assignBoxLerp is 0 its alpha is 0, so it is invisible
            // outside capture.
            m_assignBox.Draw(ScreenManager, gameTime, TransitionAlpha * m_assignBoxLerp);
            m_assignBoxText.Draw(ScreenManager, gameTime, TransitionAlpha * m_assignBoxLerp);

            spriteBatch.End();
        }


        void ControlSelected(object sender, PlayerIndexEventArgs e)
        {
            // Columns 0 and 2 hold keyboard bindings; columns 1 and 3 hold pad bindings.
            if(m_selectedEntry.X == 0 || m_selectedEntry.X == 2)
            {
                m_assignMode = true;
            }
            else
            {
                m_assignModePad = true;
            }
            // Column 2 rows 4 and 5 are the keyboard MENU_ACCEPT and MENU_CANCEL cells, which
            // HandleInput does not rebind.
            if(m_selectedEntry.X == 2 && m_selectedEntry.Y > 3)
            {
                m_assignBoxText.NewText(LanguageXML.Strings[43]);
            }
            else
            {
                m_assignBoxText.NewText(LanguageXML.Strings[42]);
            }
        }

        void DefaultsSelected(object sender, PlayerIndexEventArgs e)
        {
            // Resets the bindings in InputState first, then refreshes the cell labels from the new
            // values.
            ScreenManager.input.DefaultControls();
            UpdateKeyText();
        }

        /// <summary>
        /// Refreshes only keyboard columns 0 and 2 from KeyControls; the pad column labels keep
        /// whatever text they had.
        /// </summary>
        void UpdateKeyText()
        {
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 7; i++)
                {
                    if (j < 2 || i < 6)
                    {
                        if (j == 0)
                        {
                            m_menuEntries[j, i].Text = ScreenManager.input.KeyControls[i].ToString();
                        }
                        else if (j == 2 && i < 6)
                        {
                            m_menuEntries[j, i].Text = ScreenManager.input.KeyControls[i + (int)Items.JUMP].ToString();
                        }
                    }
                }
            }
        }
    }
}
