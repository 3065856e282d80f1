/*
 * Base for menu screens that hold a grid of entries, indexed by column and row, plus loose
 * decorative items, all faded by the transition alpha. HandleInput moves the row selection with
 * wrap-around and forwards select or cancel. Update refreshes each entry, marks the selected one
 * only while the screen is active, and calls the mouse hook for each non-null cell. Derived
 * screens fill the grid and the items and override the mouse and back-button hooks.
 * m_mouseHovering is cleared on every Update, and only those overrides can set it again.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Evnelio
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        /// <summary>
        /// Set once LoadContent has sized the background.
        /// </summary>
        public bool Loaded = false;

        #region Protected Variables
        protected bool m_hasBackButton = false;

        protected List<MenuItem> m_menuItems = new List<MenuItem>();

        #region Protected Accessors
        protected MenuEntry[,] MenuEntries { get { return m_menuEntries; } }
        #endregion

        /// <summary>
        /// Indexed [column, row]. Cells may be null and are skipped when updating and drawing.
        /// </summary>
        protected MenuEntry[,] m_menuEntries;
        /// <summary>
        /// X is the column and Y the row. Both are stored as floats and cast to int on selection.
        /// </summary>
        protected Vector2 m_selectedEntry = Vector2.Zero;

        protected string m_menuTitle;
        protected Vector2 m_titlePosition = Vector2.Zero;
        protected Vector2 m_titleOrigin = Vector2.Zero;
        protected Color m_titleColor = new Color(192, 192, 192);
        protected float m_titleScale = 1;

        protected Texture2D m_bgTexture;
        protected Rectangle m_bgRectangle;

        protected MenuItem m_backButton;
        protected MenuItem m_backText;
        protected MenuItem m_backButtonGlow;
        protected float m_backButtonGlowAlpha;
        protected bool m_backButtonGlowAlphaUp = false;

        protected bool m_mouseHovering = false;
        #endregion

        #region Public Variables
        #region Public Accessors
        public string MenuTitle { get { return m_menuTitle; } set { m_menuTitle = value; } }
        #endregion
        #endregion

        #region Constructor
        public MenuScreen(string menuTitle)
        {
            m_menuTitle = menuTitle;

            // At 60 frames per second, a 0.3 second transition moves about 16.7 / 300 = 0.056 per
            // frame and takes about 18 frames.
            TransitionOnTime = TimeSpan.FromSeconds(0.3);

            TransitionOffTime = TimeSpan.FromSeconds(0.3);
        }
        #endregion

        #region Public Methods

        public override void LoadContent()
        {
            base.LoadContent();

            // The background stretches over the whole viewport.
            m_bgRectangle = new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, 
                                                ScreenManager.GraphicsDevice.Viewport.Height);
            Loaded = true;
        }

        protected override void LateInit()
        {
            base.LateInit();
        }

        public override void HandleInput(InputState input)
        {
            if (input.IsMenuUp(ControllingPlayer) && m_menuEntries != null)
            {
                // Moving up past row 0 wraps to the last row: with 4 rows, 0 becomes -1 and then
                // 3. The navigation sound plays even on a wrap.
                m_selectedEntry.Y--;
                ScreenManager.Navigated();
                if (m_selectedEntry.Y < 0)
                    m_selectedEntry.Y = m_menuEntries.GetLength(1) - 1;
            }

            if (input.IsMenuDown(ControllingPlayer) && m_menuEntries != null)
            {
                // Moving down past the last row wraps to 0; the column never changes here.
                m_selectedEntry.Y++;
                ScreenManager.Navigated();
                if (m_selectedEntry.Y >= m_menuEntries.GetLength(1))
                    m_selectedEntry.Y = 0;
            }

            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // When the left mouse button was clicked, the selection goes through only if the
                // latest Update left m_mouseHovering set.
                if(!input.IsMouseButtonClicked(MouseButtons.LEFT_BUTTON) || m_mouseHovering)
                    OnSelectEntry((int)m_selectedEntry.X, (int)m_selectedEntry.Y, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // Cancel is checked only when select did not fire in the same call.
                OnCancel(playerIndex);
            }

            // Runs on every input call, whether or not select or cancel fired.
            BackButtonDetect();
        }

        protected virtual void OnSelectEntry(int column, int row, PlayerIndex playerIndex)
        {
            // Indexing assumes the selected column and row are in range; an empty cell selects
            // nothing.
            if (m_menuEntries != null && m_menuEntries.Length > 0 && m_menuEntries[column, row] != null)
            {
                ScreenManager.Accepted();
                m_menuEntries[column, row].OnSelectEntry(playerIndex);
            }
        }

        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ScreenManager.Canceled();
            // ExitScreen fades the screen out over TransitionOffTime before it is removed.
            ExitScreen();
        }


        /// <summary>
        /// Matches the event-handler signature, so cancel can be subscribed to events carrying
        /// PlayerIndexEventArgs.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        protected virtual void UpdateMenuEntryLocations()
        {
            double transitionOffset = Math.Pow(TransitionPosition, 2);

            Vector2 position = new Vector2(0, 175);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update each nested MenuEntry object.
            double time = gameTime.ElapsedGameTime.TotalSeconds;

            // Cleared before the loop so that only the MouseNavigation calls in this frame can set
            // it.
            m_mouseHovering = false;

            if (m_menuEntries != null)
            {
                for (int x = 0; x < m_menuEntries.GetLength(0); x++)
                {
                    for (int y = 0; y < m_menuEntries.GetLength(1); y++)
                    {
                        // Highlighting needs IsActive: no other screen focused, and the state is
                        // transitioning on or active.
                        bool isSelected = IsActive && (x == m_selectedEntry.X && y == m_selectedEntry.Y);

                        if (m_menuEntries[x, y] != null)
                        {
                            m_menuEntries[x, y].Update(this, isSelected, gameTime);
                            MouseNavigation(x, y);
                        }
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice graphics = ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Nothing is drawn while a loading screen is present.
            if (Global.LoadingScreen == null)
            {
                spriteBatch.Begin();
                if(m_bgTexture != null)
                    spriteBatch.Draw(m_bgTexture, m_bgRectangle, Color.White * TransitionAlpha);
                // Draw order is background, unflagged items, grid entries, DrawAfterEntries items,
                // title, then the back button and its text. All of it happens in one SpriteBatch
                // pass, so later layers overlap earlier ones.
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    if (!m_menuItems[i].DrawAfterEntries)
                        m_menuItems[i].Draw(this, gameTime, TransitionAlpha);
                }
                if (m_menuEntries != null)
                {
                    for (int x = 0; x < m_menuEntries.GetLength(0); x++)
                    {
                        for (int y = 0; y < m_menuEntries.GetLength(1); y++)
                        {
                            MenuEntry menuEntry = m_menuEntries[x, y];

                            bool isSelected = IsActive && (x == m_selectedEntry.X && y == m_selectedEntry.Y);

                            if (menuEntry != null)
                                menuEntry.Draw(this, isSelected, gameTime, TransitionAlpha);
                        }
                    }
                }
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    if (m_menuItems[i].DrawAfterEntries)
                        m_menuItems[i].Draw(this, gameTime, TransitionAlpha);
                }
                spriteBatch.DrawString(font, m_menuTitle, m_titlePosition, m_titleColor * TransitionAlpha,
                            0, m_titleOrigin, m_titleScale, SpriteEffects.None, 0);
                // m_backText has no null check of its own, so it must be set whenever m_backButton
                // is.
                if (m_hasBackButton && m_backButton != null)
                {
                    m_backButton.Draw(this, gameTime, TransitionAlpha);
                    m_backText.Draw(this, gameTime, TransitionAlpha);
                }
                spriteBatch.End();
            }
        }

        public virtual void MouseChangedEntry()
        { }

        protected virtual void MouseNavigation(int _x, int _y)
        { }

        protected virtual void BackButtonDetect()
        { }
        #endregion
    }
}
