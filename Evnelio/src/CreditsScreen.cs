/*
 * Shows a credits screen built from four menu items: a full-screen darkness sprite, a background
 * sprite, a block of credits text and a top sprite. Update scrolls the text upward at a fixed
 * speed each frame and exits the screen once the text passes a cutoff. LoadContent must run before
 * Update, because Update and OnCancel reach the text and the top sprite by their list positions 2
 * and 3. The top sprite stays hidden until the screen has fully faded in, and is hidden again when
 * the screen exits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    #region CREDITSSCREEN ----------------------------------------------------------------------------------------//
    class CreditsScreen : MenuScreen
    {

        #region VARIABLES --------------//
        /// <summary>
        /// Set when the scroll cutoff first triggers OnCancel, so the exit is requested once even
        /// though Update keeps running while the screen transitions off.
        /// </summary>
        protected bool m_canceled;
        #endregion

        #region CONSTRUCTOR/INITIALIZE -------------//
        public CreditsScreen()
            : base( "" )
        {
        }

        /// <summary>
        /// Load graphics content for this screen. This uses the shared ContentManager
        /// provided by the Game class, so the content will remain loaded forever.
        /// Whenever a subclass of MenuScreen implements its own LoadContent, it should
        /// first call its base.LoadContent to initialize the menu entries.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            int v_height = ScreenManager.GraphicsDevice.Viewport.Height;
            int v_width = ScreenManager.GraphicsDevice.Viewport.Width;
            // Scale is measured against a 1920-pixel-wide layout; at 1280 wide, v_scale becomes
            // 1280 / 1920 ≈ 0.667.
            float v_scale = (float)v_width;
            v_scale /= 1920.0f;
            Color v_textColor = new Color(255, 211, 0);
            int v_containerHeight = (int)(v_height * 0.037f);
            int v_containerWidth = (int)(v_width * 0.141f);

            m_titlePosition = new Vector2(v_width * 0.5f, v_height * 0.153f);
            // Using half the measured title size as the origin centers the title on
            // m_titlePosition.
            m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle) * 0.5f;
            m_titleColor = v_textColor;
            m_titleScale = v_scale;

            // Credits text is drawn at 66% of the title scale, e.g. 0.667 * 0.66 ≈ 0.44 at 1280
            // wide.
            v_scale *= 0.66f;
            MenuItem v_creditsText = new MenuItem(LanguageXML.Strings[129], null, v_containerHeight, v_containerWidth, v_scale, v_textColor);

            // Dividing by 0.6 gives the sprites 0.66 / 0.6 = 1.1 times the title scale, e.g. 0.44
            // / 0.6 ≈ 0.733 at 1280 wide.
            v_scale /= 0.6f;
            v_containerHeight = v_height;
            v_containerWidth = v_width;
            Texture2D v_bgTexture = ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/BaseCredits" );
            MenuItem v_bgSprite = new MenuItem( "", v_bgTexture, v_containerHeight, v_containerWidth, v_scale, v_textColor);

            v_containerHeight = v_height;
            v_containerWidth = (int)(v_width * 0.517);
            Texture2D v_topTexture = ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/CreditsTop" );
            MenuItem v_topSprite = new MenuItem( "", v_topTexture, v_containerHeight, v_containerWidth, v_scale, v_textColor);

            // The text starts at the bottom edge of the viewport, so it scrolls into view from
            // below.
            v_creditsText.NewPosition(new Vector2(v_width * 0.5f, v_height * 1));
            v_bgSprite.NewPosition(new Vector2(v_width * 0, v_height * 0.06f));
            v_topSprite.NewPosition(new Vector2(v_width * 0.235f, v_height * 0.000f));

            // The add order fixes the indices: 0 darkness, 1 background, 2 credits text, 3 top
            // sprite. Update and OnCancel depend on these positions.
            m_menuItems.Add( new MenuItem( "", ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/ArmoryDarkness" ), v_height, v_width, v_scale, v_textColor) );
            m_menuItems.Add( v_bgSprite );
            m_menuItems.Add( v_creditsText );
            m_menuItems.Add( v_topSprite );

            m_menuItems[3].Visible = false;
        }
        #endregion
        #region UPDATE METHODS -------------//
        /// <summary>
        /// Scrolls the credits text upwards and leaves the screen once it
        /// has scrolled far enough.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if( !m_menuItems[3].Visible && TransitionAlpha >= 1.0f )
            {
                m_menuItems[3].Visible = true;
            }
            // The text moves up 45 pixels per second, whatever the frame rate; at 60 fps that is
            // 0.75 pixels per frame.
            m_menuItems[2].NewPosition( m_menuItems[2].Position + new Vector2( 0 , -45 * (float)gameTime.ElapsedGameTime.TotalSeconds ) );
            // Starting at y = 1080, reaching -9001 takes (1080 + 9001) / 45 ≈ 224 seconds.
            if( m_menuItems[2].Position.Y < -9001 && !m_canceled )
            {
                m_canceled = true;
                // A null ControllingPlayer means any player may control the screen, so the call
                // falls back to PlayerIndex.One.
                OnCancel( ControllingPlayer == null ? PlayerIndex.One : ControllingPlayer.Value );
            }
        }

        /// <summary>
        /// Exits the credits screen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();

            m_menuItems[3].Visible = false;
        }
        #endregion


    }
    #endregion //END CREDITSSCREEN ------------------------------------------------------------------------------//
}
