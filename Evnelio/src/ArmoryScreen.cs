/*
 * Lists the closed saves as a scrollable sword menu and shows the selected sword's nine power
 * levels as a 3×3 grid of dots, four icon covers and a 3D sword preview. LoadContent starts
 * LoadArmory on a background thread, and Update, HandleInput and Draw do nothing until LoadArmory
 * sets Loaded. LoadArmory counts the saves, reads each one's levels into m_swordsPowerLevels,
 * builds one button per save and adds the fixed items to m_menuItems in the order the Items enum
 * indexes. Up and down input move the selection, scroll the six-row window through NewPositions
 * and SlideUpdated, and refresh the dots, icons and preview through NewSwordSelected. Choosing a
 * button loads that save and starts the arena.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Evnelio.SwordViewer;

namespace Evnelio
{
    class ArmoryScreen : MenuScreen
    {
        /// <summary>
        /// Indices into m_menuItems. They are only right because LoadArmory adds the items in
        /// exactly this order: window, two arrows, four icons, A button, arena label, then the nine
        /// dots from DOTS_START on.
        /// </summary>
        protected enum Items
        {
            WINDOW = 0,
            ARROW_TOP,
            ARROW_BOT,
            SOUL,
            SLASH,
            GHOST,
            NUKE,
            A_BUTTON,
            ARENA,
            DOTS_START,
            END
        };

        private Thread m_backgroundThread;

        /// <summary>
        /// Row 0 to 5 inside the visible window. HandleInput keeps m_selectedEntry.Y equal to
        /// m_selectedOnScreen minus m_selectedOffset, so row 5 with offset -2 is entry 7.
        /// </summary>
        protected int m_selectedOnScreen;   //entry position on screen
        /// <summary>
        /// Zero or negative: the number of entries scrolled off above the window, as a negative
        /// count.
        /// </summary>
        protected int m_selectedOffset;     //offset of entries

        /// <summary>
        /// One row per save with nine levels each. Column 0 picks the sword texture, column 1 the
        /// model and columns 3 to 8 the six effect views (see SwordView.SetLevels), while the dots
        /// show all nine.
        /// </summary>
        protected int[,] m_swordsPowerLevels;
        protected int m_swordAmount;
        protected MenuDot[,] m_dots;
        protected SwordViewerScreen m_swordViewer;

        /// <summary>
        /// Second copy of the A button drawn over the first in additive blend, with
        /// m_buttonGlowAlpha ramping it in and out.
        /// </summary>
        protected MenuItem m_buttonAGlow;
        protected float m_buttonGlowAlpha;
        protected bool m_buttonGlowAlphaUp = true;

        public ArmoryScreen()
            : base("")
        {
            // Created here so that LoadArmory can give it the ScreenManager and load its content
            // on the loader thread.
            m_swordViewer = new SwordViewerScreen();

            IsPopup = true;
            m_hasBackButton = true;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Keeps Update, HandleInput and Draw idle while LoadArmory builds the menu on the
            // other thread.
            Loaded = false;
            ScreenManager.StartLoadingRotator();

            // The menu is built off the main thread so the loading rotator keeps animating until
            // EndLoadingRotator.
            ThreadStart backgroundThreadStart = new ThreadStart(LoadArmory);
            m_backgroundThread = new Thread(backgroundThreadStart);
            if (m_backgroundThread != null) m_backgroundThread.Start();
        }

        protected void LoadArmory()
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });

            m_swordViewer.ScreenManager = ScreenManager;
            m_swordViewer.LoadContent();

            if (!Global.QuestManager.DefeatedGoldManticore)
            {
                m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/MenuBackground720p");
            }
            else
            {
                m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/StartScreenManticore");
            }

            Texture2D buttonTex = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ButtonWhiteWide");
            Texture2D buttonGoldTex = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ButtonGoldWide");
            Texture2D focusTex = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ButtonHighlightWide");
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            int height = viewport.Height;
            int width = ScreenManager.GraphicsDevice.Viewport.Width;
            // For a 1280×720 viewport this gives buttons 45 px high and 245 px wide.
            int itemHeight = (int)(height * 0.105f * 0.6f);
            int itemWidth = (int)(width * 0.32f * 0.6f);
            // Scale relative to a 1920 px wide screen. At 1280 wide the title gets 0.667, and
            // after the 0.6 factor below, buttons and items get 0.4.
            float fontSize = width;
            fontSize /= 1920.0f;
            Color buttonTextColor = new Color(255, 211, 00);

            MenuTitle = LanguageXML.Strings[18];
            m_titlePosition = new Vector2(width * 0.215f, height * 0.181f);
            m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle) * 0.5f;
            m_titleColor = new Color(255, 211, 0);
            m_titleScale = fontSize;
            fontSize *= 0.6f;

            try
            {
                // Counts how many of save slots 1 to 30 exist; the loop below then reads saves 1
                // to m_swordAmount by number. If the save device throws, the screen returns to the
                // start screen and loading goes on with the count reached so far.
                if (Global.SaveDevice != null && Global.SaveDevice.IsReady)
                {
                    for (int i = 0; i < 30; i++)
                    {
                        if (Global.SaveDevice.FileExists(Global.containerName, Global.fileName_closedSave + (i + 1)))
                        {
                            m_swordAmount++;
                        }
                    }
                }
            }
            catch
            {
                ScreenManager.ReturnToStart();
            }
            // The second dimension of 9 must cover what ProcessPowerLevels returns, because the
            // copy loop below walks swordsLevels.Length values into it.
            m_swordsPowerLevels = new int[m_swordAmount, 9];

            int[] images = new int[m_swordAmount];
            int[] swordsLevels = new int[9];

            string[] names = new string[m_swordAmount];

            for (int i = 0; i < m_swordAmount; i++)
            {
                // Also fills the button name and image flag for save i + 1.
                swordsLevels = Global.QuestManager.ProcessPowerLevels(Global.fileName_closedSave + (i + 1),out names[i], out images[i]);

                for (int j = 0; j < swordsLevels.Length; j++)
                {
                    m_swordsPowerLevels[i, j] = swordsLevels[j];
                }
            }

            MenuButton[] buttons;
            buttons = new MenuButton[m_swordAmount];
            // A single column (first dimension 1), so input only ever moves m_selectedEntry.Y.
            m_menuEntries = new MenuEntry[1, m_swordAmount];

            for (int i = 0; i < m_swordAmount; i++)
            {
                // An image flag of 1 gives the gold button, and any other value the white one.
                buttons[i] = new MenuButton(names[i], (images[i] == 1) ? buttonGoldTex : buttonTex, focusTex, itemHeight, itemWidth, fontSize, Color.Black);
                buttons[i].Selected += new EventHandler<PlayerIndexEventArgs>(SaveSelected);
                m_menuEntries[0, i] = buttons[i];
            }

            Texture2D windowTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/BaseArmory");
            Texture2D arrowTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Pointer");

            itemHeight = (int)(height * 0.8f);
            itemWidth = (int)(width * 0.8f);
            MenuItem windowMenu = new MenuItem("", windowTexture, itemHeight, itemWidth, fontSize, Color.White);

            itemHeight = (int)(height * 0.074f);
            itemWidth = (int)(width * 0.031f);
            MenuItem arrowTopMenu = new MenuItem("", arrowTexture, itemHeight, itemWidth, fontSize, Color.White);
            MenuItem arrowBotMenu = new MenuItem("", arrowTexture, itemHeight, itemWidth, fontSize, Color.White);
            arrowBotMenu.FlipVertically = true;

            windowMenu.NewPosition(new Vector2(width * 0.102f, height * 0.102f));
            arrowTopMenu.NewPosition(new Vector2(width * 0.205f, height * 0.266f));
            arrowBotMenu.NewPosition(new Vector2(width * 0.205f, height * 0.798f));

            m_menuItems.Add(windowMenu);    //MainWindow
            m_menuItems.Add(arrowTopMenu);  //ArrowTop
            m_menuItems.Add(arrowBotMenu);  //ArrowBot

            // Run here because both need m_menuEntries and the two arrow items already added. At
            // offset 0 the top arrow starts hidden.
            NewPositions();
            SlideUpdated();

            Texture2D icons = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ArmoryBlackSquare");

            itemHeight = (int)(height * 0.106f);
            itemWidth = (int)(width * 0.064f);

            // Four black squares whose visibility NewSwordSelected sets per sword.
            m_menuItems.Add(new MenuItem("", icons, itemHeight, itemWidth, fontSize, Color.White));
            m_menuItems[(int)Items.SOUL].NewPosition(new Vector2(width * 0.364f, height * 0.629f));

            m_menuItems.Add(new MenuItem("", icons, itemHeight, itemWidth, fontSize, Color.White));
            m_menuItems[(int)Items.SLASH].NewPosition(new Vector2(width * 0.439f, height * 0.674f));

            m_menuItems.Add(new MenuItem("", icons, itemHeight, itemWidth, fontSize, Color.White));
            m_menuItems[(int)Items.GHOST].NewPosition(new Vector2(width * 0.513f, height * 0.674f));

            m_menuItems.Add(new MenuItem("", icons, itemHeight, itemWidth, fontSize, Color.White));
            m_menuItems[(int)Items.NUKE].NewPosition(new Vector2(width * 0.587f, height * 0.629f));

            // Both sides come from the width so the A button stays square.
            itemHeight = (int)(width * 0.065f);
            itemWidth = (int)(width * 0.065f);

            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ButtonA"), itemHeight, itemWidth, fontSize, buttonTextColor));
            m_menuItems[(int)Items.A_BUTTON].NewPosition(new Vector2(width * 0.400f, height * 0.79f));

            m_menuItems.Add(new MenuItem(LanguageXML.Strings[19], null, itemHeight, itemWidth, fontSize, buttonTextColor));
            m_menuItems[(int)Items.ARENA].NewPosition(new Vector2(width * 0.46f, height * 0.83f));

            m_menuItems[(int)Items.ARENA].TextCentered = false;

            // Placed exactly over the A button so the additive glow in Draw lines up with it.
            m_buttonAGlow = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ButtonA"), itemHeight, itemWidth, 1, Color.White);
            m_buttonAGlow.NewPosition(m_menuItems[(int)Items.A_BUTTON].Position);

            Texture2D dotTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/GreenDot");

            // Dot (i, j) sits in column i, stepping 0.087 of the width, and row j, stepping 0.131
            // of the height. NewSwordSelected gives it level i * 3 + j, so column 0 shows levels 0
            // to 2.
            itemHeight = (int)(height * 0.077f * 0.5f);
            itemWidth = (int)(width * 0.043f * 0.5f);

            m_dots = new MenuDot[3, 3];
            for (int i = 0; i < m_dots.GetLength(0); i++)
            {
                for (int j = 0; j < m_dots.GetLength(1); j++)
                {
                    m_dots[i, j] = new MenuDot("", dotTexture, itemHeight, itemWidth, fontSize, Color.White, ((float)height) * -0.02f);
                    m_dots[i, j].NewPosition(new Vector2(width * 0.374f + width * 0.087f * i, height * 0.308f + height * 0.131f * j));
                    m_dots[i, j].DotAmount = 0;
                    m_menuItems.Add(m_dots[i, j]);
                }
            }

            // Fills the dots, icons and preview for entry 0 before the screen becomes visible.
            NewSwordSelected();

            // Set last so Update, input and Draw never see a half-built menu.
            Loaded = true;
            ScreenManager.EndLoadingRotator();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();

            // Unloads the viewer's content and then destroys it.
            m_swordViewer.UnloadContent();
            m_swordViewer.Destroy();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (Loaded)
            {
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                m_swordViewer.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Ramps at 1.5 per second, so 0 to 1 takes about 0.67 s and a full pulse about
                // 1.33 s. The direction flips only once a bound is passed, so one frame's step can
                // overshoot slightly.
                m_buttonGlowAlpha += (m_buttonGlowAlphaUp ? delta : -delta) * 1.5f;

                if (m_buttonGlowAlpha >= 1)
                {
                    m_buttonGlowAlphaUp = false;
                }
                else if (m_buttonGlowAlpha <= 0)
                {
                    m_buttonGlowAlphaUp = true;
                }
            }
        }

        public override void HandleInput(InputState input)
        {
            if (Loaded)
            {
                // Selection and window row move together. When the row reaches -1, the selection
                // has passed the top of the window, so the row is clamped to 0 and the offset
                // rises by one to slide the list down. For example, entry 2 on row 0 with offset
                // -2 becomes entry 1 with offset -1.
                if (input.IsMenuUp(ControllingPlayer)) //Up
                {
                    if (m_selectedEntry.Y > 0) //if it's not the first one, decrese selection
                    {
                        m_selectedEntry.Y--;
                        m_selectedOnScreen--;
                    }
                    if (m_selectedOnScreen < 0) //if it's the first it came down one
                    {
                        m_selectedOnScreen = 0;
                        m_selectedOffset += 1;
                        NewPositions();
                        SlideUpdated();
                    }

                    // Runs on every press, even at the first entry where nothing changed.
                    NewSwordSelected();
                }
                // Mirror of the up case. With 8 saves, entry 5 on row 5 becomes entry 6, the row
                // clamps back to 5 and the offset drops to -1, which hides entry 0 and shows the
                // top arrow.
                if (input.IsMenuDown(ControllingPlayer)) //Down
                {
                    if (m_selectedEntry.Y < m_menuEntries.GetLength(1) - 1) //if it's not the last one, incrase selection
                    {
                        m_selectedEntry.Y++;
                        m_selectedOnScreen++;
                    }
                    if (m_selectedOnScreen > 5) //if it's the last it came up one
                    {
                        m_selectedOnScreen = 5;
                        m_selectedOffset -= 1;
                        NewPositions();
                        SlideUpdated();
                    }

                    NewSwordSelected();
                }

                PlayerIndex p;
                if (input.IsMenuSelect(ControllingPlayer, out p)) // Pressed A
                {
                    OnSelectEntry((int)m_selectedEntry.X, (int)m_selectedEntry.Y, p);
                }
                else if (input.IsMenuCancel(ControllingPlayer, out p)) // Pressed B
                {
                    OnCancel(p);
                }

                BackButtonDetect();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (Loaded)
            {
                base.Draw(gameTime);
                m_swordViewer.Draw(gameTime);
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont font = ScreenManager.Font;

                // Additive blend makes the overlay brighten the A button. Its alpha is also scaled
                // by TransitionAlpha so it fades along with the screen.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

                m_buttonAGlow.Draw(ScreenManager, gameTime, TransitionAlpha * m_buttonGlowAlpha);

                spriteBatch.End();
            }
        }

        /// <summary>
        /// Uses the current selection rather than the sender. Save number Y + 1 is the same
        /// numbering LoadArmory read, and ArmoryArena is set before the arena gameplay screen is
        /// loaded.
        /// </summary>
        private void SaveSelected(object sender, PlayerIndexEventArgs e)
        {
            Global.QuestManager.LoadData(Global.fileName_closedSave + (m_selectedEntry.Y + 1));
            Global.QuestManager.ArmoryArena = true;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameScreen[] { new GameplayScreen(GameplayScreen.GameLevel.ARENA, true) });
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
        }

        /// <summary>
        /// Does nothing when there are no saves. Otherwise it copies the selected row into the
        /// dots, passes the whole table and the row index to the preview, and shows each icon
        /// square when either of its two levels is 0; for example SOUL covers levels 3 and 4.
        /// </summary>
        protected void NewSwordSelected()
        {
            if (m_swordsPowerLevels.Length > 0)
            {
                for (int i = 0; i < m_dots.GetLength(0); i++)
                {
                    for (int j = 0; j < m_dots.GetLength(1); j++)
                    {
                        m_dots[i, j].DotAmount = m_swordsPowerLevels[(int)m_selectedEntry.Y, i * m_dots.GetLength(1) + j];
                    }
                }

                m_swordViewer.SwordView.SetLevels(m_swordsPowerLevels, (int)m_selectedEntry.Y);

                m_menuItems[(int)Items.SOUL].Visible = m_swordsPowerLevels[(int)m_selectedEntry.Y, 3] == 0 || m_swordsPowerLevels[(int)m_selectedEntry.Y, 4] == 0;
                m_menuItems[(int)Items.SLASH].Visible = m_swordsPowerLevels[(int)m_selectedEntry.Y, 2] == 0 || m_swordsPowerLevels[(int)m_selectedEntry.Y, 5] == 0;
                m_menuItems[(int)Items.GHOST].Visible = m_swordsPowerLevels[(int)m_selectedEntry.Y, 7] == 0 || m_swordsPowerLevels[(int)m_selectedEntry.Y, 8] == 0;
                m_menuItems[(int)Items.NUKE].Visible = m_swordsPowerLevels[(int)m_selectedEntry.Y, 1] == 0 || m_swordsPowerLevels[(int)m_selectedEntry.Y, 6] == 0;
            }
        }

        /// <summary>
        /// Entry i goes on row i + m_selectedOffset, at 0.354 of the height plus 0.071 per row.
        /// Rows outside 0 to 5 are pushed 1000 px off screen. At 720p with offset -1, entry 1 lands
        /// on row 0 at y ≈ 254.9 and entry 0 at about -796.
        /// </summary>
        protected void NewPositions()
        {
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            int height = viewport.Height;
            int width = ScreenManager.GraphicsDevice.Viewport.Width;
            for (int i = 0; i < m_menuEntries.GetLength(1); i++)
            {
                Vector2 pos = new Vector2(width * 0.122f, height * 0.354f + height * 0.071f * (i + m_selectedOffset));
                if ((i + m_selectedOffset) < 0) pos.Y -= 1000;
                else if ((i + m_selectedOffset) > 5) pos.Y += 1000;
                m_menuEntries[0, i].NewPosition(pos);
            }
        }

        /// <summary>
        /// The top arrow shows while entries are scrolled off above (offset below 0). The bottom
        /// arrow shows while there are more than six saves and the offset is above -(count - 6),
        /// the lowest that scrolling reaches. With 8 saves, offsets 0 and -1 show it and -2 hides
        /// it.
        /// </summary>
        protected void SlideUpdated()
        {
            m_menuItems[(int)Items.ARROW_TOP].Visible = false;
            m_menuItems[(int)Items.ARROW_BOT].Visible = false;
            if (m_selectedOffset < 0)
            {
                m_menuItems[(int)Items.ARROW_TOP].Visible = true;
            }
            if (m_selectedOffset > -(m_swordAmount - 6) && m_swordAmount > 6)
            {
                m_menuItems[(int)Items.ARROW_BOT].Visible = true;
            }
        }
    }
}
