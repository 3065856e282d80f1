/*
 * Shows a popup where the player picks Normal or Hard, then moves on to the commander screen.
 * LoadContent sizes every element from the viewport and places two buttons in a one-row grid. It
 * then adds two gears and a centered window to the item list, and Update spins the gears each
 * frame. Choosing a button stores 0 or 1 as the quest manager's difficulty and hands off to the
 * loading screen. Draw lays a gray veil over what lies beneath before the base menu draws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    /// <summary>
    /// This screen implements Difficulty Screen where a player can decide
    /// between two modes. Normal Mode and Hard Mode.
    /// </summary>
    class DifficultyScreen : MenuScreen
    {
        private Texture2D darkBgTexture;
        private Rectangle bgRec;

        /// <summary>
        /// Indices into m_menuItems. They hold only because LoadContent adds the two gears and then
        /// the window in exactly this order.
        /// </summary>
        protected enum Items
        {
            GEAR_1,
            GEAR_2,
            WINDOW,
            END
        }

        /// <summary>
        /// Constructor sets the screen up as a popup.
        /// </summary>
        public DifficultyScreen() : base("")
        {
            IsPopup = true;

            m_hasBackButton = true;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            int vH = viewport.Height;
            int vW = ScreenManager.GraphicsDevice.Viewport.Width;
            // Scale relative to a 1920-wide layout; at 1280 pixels wide it is about 0.667.
            float ratio = vW; ratio /= 1920;

            Color titleColor = new Color(255, 211, 0);

            // Set up items
            {
                // Button size follows the viewport: at 1280x720 the height is 720*0.103*0.65 = 48
                // and the width 1280*0.321*0.65 = 267 after truncation.
                int height = (int)((float)vH * 0.103f * 0.65f);
                int width = (int)((float)vW * 0.321f * 0.65f);
                // Button text uses 80 percent of the screen scale. The division after this block
                // restores the full ratio for the gears and window.
                ratio *= 0.8f;

                // Set up the texture
                Texture2D dummyTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ButtonBrownWide");
                Texture2D selectorTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ButtonHighlightWide");

                MenuEntry normalMenuEntry = new MenuButton(LanguageXML.Strings[70], dummyTexture, selectorTexture, height, width, ratio, titleColor);
                MenuEntry hardMenuEntry = new MenuButton(LanguageXML.Strings[71], dummyTexture, selectorTexture, height, width, ratio, titleColor);
                MenuEntry backMenuEntry = new MenuButton(LanguageXML.Strings[5], dummyTexture, selectorTexture, height, width, ratio, titleColor);

                normalMenuEntry.Selected += NormalSelected;
                hardMenuEntry.Selected += HardSelected;

                // A grid of one row and two columns; the placement loop walks the second
                // dimension.
                m_menuEntries = new MenuEntry[1, 2];
                m_menuEntries[0, 0] = normalMenuEntry;
                m_menuEntries[0, 1] = hardMenuEntry;

                float top = 0.432f;
                // Centers the column on the first button's width, which all buttons share since
                // they are built with the same size.
                float lefts = vW * 0.5f - m_menuEntries[0, 0].Rectangle.Width * 0.5f;
                for (int i = 0; i < m_menuEntries.GetLength(1); ++i)
                {
                    // Stacks the buttons downward from 43.2 percent of the height in steps of 8.6
                    // percent; at 720 high they sit at y 311 and 373.
                    m_menuEntries[0, i].NewPosition(new Vector2(lefts, vH * top + vH * 0.086f * i));
                }
            }
            ratio /= 0.8f;

            darkBgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/GraySquare");
            bgRec = new Rectangle(0, 0, vW, vH);

            // Create the gear Menu Items
            {
                int height = (int)((float)vH * 0.235f);
                // Both sides come from the height, so the gear stays square on any aspect ratio.
                int width = (int)((float)vH * 0.235f);
                m_menuItems.Add(new MenuItem("" , ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Cog1") , height , width , ratio , Color.Black));
                // A centered origin makes Update spin the gear about its middle rather than its
                // corner.
                m_menuItems[(int)Items.GEAR_1].CenterOrigin();
            }
            {
                int height = (int)((float)vH * 0.38f);
                int width = (int)((float)vH * 0.38f);
                m_menuItems.Add(new MenuItem("" , ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Cog2") , height , width , ratio , Color.Black));
                m_menuItems[(int)Items.GEAR_2].CenterOrigin();
            }
            m_menuItems[(int)Items.GEAR_1].NewPosition(new Vector2((float)vW * 0.57f, vH * 0.75f));
            m_menuItems[(int)Items.GEAR_2].NewPosition(new Vector2((float)vW * 0.710f, vH * 0.65f));

            // Create the window Menu Item
            int windowHeight = (int)((float)vH * .468f);
            int windowWidth = (int)((float)vW * .517f);

            Texture2D windowBase = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/Difficulty");
            Viewport viewBounds = ScreenManager.GraphicsDevice.Viewport;
            MenuItem windowItem = new MenuItem("" , windowBase , windowHeight , windowWidth , ratio , titleColor);
            Vector2 viewportSize = new Vector2(viewBounds.Width, viewBounds.Height);
            // Centers the window by taking half of what is left of the viewport once the window's
            // size is subtracted.
            windowItem.NewPosition((viewportSize - new Vector2(windowItem.Width, windowItem.Height)) / 2f);
            m_menuItems.Add(windowItem);
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The gears turn in opposite directions at different rates, scaled by elapsed seconds
            // so the speed does not depend on frame rate.
            m_menuItems[(int)Items.GEAR_1].Rotation -= deltaTime * 0.32f;
            m_menuItems[(int)Items.GEAR_2].Rotation += deltaTime * 0.20f;
        }

        #region Handle Input

        /// <summary>
        /// Event handler for when the Normal menu entry is selected.
        /// </summary>
        private void NormalSelected(object sender, PlayerIndexEventArgs e)
        {
            // Normal is stored as 0; the loading screen is then asked to bring up a new commander
            // screen.
            Global.QuestManager.Difficulty = 0;
            LoadingScreen.Load(ScreenManager, false, e.PlayerIndex, new CommanderScreen());
        }

        /// <summary>
        /// Event handler for when the Hard menu entry is selected.
        /// </summary>
        private void HardSelected(object sender, PlayerIndexEventArgs e)
        {
            // Same path as the normal choice, with 1 marking hard.
            Global.QuestManager.Difficulty = 1;
            LoadingScreen.Load(ScreenManager, false, e.PlayerIndex, new CommanderScreen());
        }


        /// <summary>
        /// Event handler for when the Back menu entry is selected.
        /// This closes the difficulty screen.
        /// </summary>
        private void BackSelected(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(sender, e);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the difficulty screen. This darkens down the screen
        /// that is underneath us, and then chains to the base MenuScreen.Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Color the foreground
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();

            // The veil is drawn and its batch ended before the base draw, so the buttons and gears
            // land on top of it undarkened. TransitionAlpha fades it in and out together with the
            // screen.
            spriteBatch.Draw(darkBgTexture, bgRec, Color.Gray * 0.6f * TransitionAlpha);

            spriteBatch.End();
            base.Draw(gameTime);
        }

        #endregion
    }
}
