/*
 * Presents a five-page help screen. Page 0 shows a controls diagram with eight text labels, and
 * pages 1 to 4 each show two help images with a text block beside each. LoadContent adds its menu
 * items in exactly the order of the Items enum, so the enum values double as indices into
 * m_menuItems. Page turns come from menu left and right input and from two clickable buttons, and
 * all of them go through ChangeScreen. ChangeScreen wraps the page number, switches which items
 * are visible and loads the page's textures and strings. A glow over the window item pulses:
 * Update ramps its alpha up and down, and Draw renders it additively.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
#region HELPSCREEN -----------------------------------------------------------------------------------------------//
    class HelpScreen : MenuScreen
    {
        /// <summary>
        /// Each value is the index of the matching item in m_menuItems as added in LoadContent, and
        /// END is the item count used as the loop bound in ChangeScreen. Reordering the enum or the
        /// Add calls breaks this mapping.
        /// </summary>
        protected enum Items
        {
            WINDOW,
            MOVE,
            PAUSE,
            MAP,
            DASH,
            QUICK,
            HEAVY,
            JUMP,
            BLOCK,
            PAGE,
            IMG_TOP,
            IMG_BOT,
            TXT_TOP,
            TXT_BOT,
            END,
        }

#region VARIABLES ------------//
        /// <summary>
        /// Highest page index. Pages run from 0 to SCREEN_NUM, which gives the five pages shown in
        /// the "/5" label.
        /// </summary>
        protected const int SCREEN_NUM = 4;
        protected MenuItem m_arrowGlow;
        /// <summary>
        /// Glow opacity, moved back and forth across the 0 to 1 range by Update.
        /// </summary>
        protected float m_arrowGlowAlpha;
        /// <summary>
        /// Current page. It starts at 0, but LoadContent ends with ChangeScreen(true), so the
        /// screen opens on page 1 with the label "Page 2/5".
        /// </summary>
        protected int m_pageNum;
        protected bool m_arrowGlowAlphaUp = true;
#endregion

        //CONSTRUCTOR------------------------------------
#region CONSTRUCTOR/INITIALIZE -----------//
        public HelpScreen()
            : base( "" )
        {
            m_hasBackButton = true;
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
            // The background texture depends on quest progress: a different start image is used
            // once the Gold Manticore has been defeated.
            if( !Global.QuestManager.DefeatedGoldManticore )
            {
                m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/Base/MenuBackground720p" );
            }
            else
            {
                m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/Base/StartScreenManticore" );
            }

            int v_height = ScreenManager.GraphicsDevice.Viewport.Height;
            int v_width = ScreenManager.GraphicsDevice.Viewport.Width;
            float v_scale = (float)v_width;
            v_scale /= 1920.0f;
            Color v_textColor = new Color(255, 211, 0);
            int v_containerHeight = (int)(v_height * 0.037f);
            int v_containerWidth = (int)(v_width * 0.141f);

            MenuTitle = LanguageXML.Strings[44];

            m_titlePosition = new Vector2(v_width * 0.5f, v_height * 0.153f);
            m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle) * 0.5f;
            m_titleColor = v_textColor;
            m_titleScale = v_scale;

            // The buttons and the help items are drawn at 80% of the title scale.
            v_scale *= 0.8f;
            v_containerHeight = (int)(v_height * 0.1f);
            v_containerWidth = (int)(v_width * 0.1f);
            Texture2D v_blankTexture = ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/Blank" );
            MenuEntry v_leftButton = new MenuButton( "", v_blankTexture, null, v_containerHeight, v_containerWidth, v_scale, v_textColor);
            MenuEntry v_rightButton = new MenuButton( "", v_blankTexture, null, v_containerHeight, v_containerWidth, v_scale, v_textColor);
            // Clicking either button routes through LeftClicked or RightClicked to ChangeScreen,
            // the same path that keyboard and gamepad input take.
            v_leftButton.Selected += LeftClicked;
            v_rightButton.Selected += RightClicked;
            v_leftButton.NewPosition(new Vector2(v_width * 0.098f, v_height * 0.45f ));
            v_rightButton.NewPosition(new Vector2(v_width * 0.82f, v_height * 0.45f ));
            // A grid of two columns and one row. HandleInput picks the selected button with
            // m_selectedEntry.X as the column and m_selectedEntry.Y as the row.
            m_menuEntries = new MenuEntry[ 2 , 1 ]; //2 = num columns,  1 = num rows
            m_menuEntries[0, 0] = v_leftButton;
            m_menuEntries[1, 0] = v_rightButton;

            Texture2D v_templateTexture = ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/Base/BaseHelp" );
            v_containerHeight = (int)( v_height * 0.8f );
            v_containerWidth = (int)(v_width * 0.8f );
            MenuItem v_helpTemplate = new MenuItem("", v_templateTexture, v_containerHeight, v_containerWidth, v_scale, Color.White);
            MenuItem v_windowText = new MenuItem(LanguageXML.Strings[45], null, v_containerHeight, v_containerWidth, v_scale, Color.Black);
            MenuItem v_moveText = new MenuItem(LanguageXML.Strings[46], null, v_containerHeight, v_containerWidth, v_scale, Color.Black);
            MenuItem v_pauseText = new MenuItem(LanguageXML.Strings[47], null, v_containerHeight, v_containerWidth, v_scale, Color.Black);
            MenuItem v_mapText = new MenuItem(LanguageXML.Strings[48], null, v_containerHeight, v_containerWidth, v_scale, Color.Black);
            MenuItem v_dashText = new MenuItem(LanguageXML.Strings[49], null, v_containerHeight, v_containerWidth, v_scale, Color.Black);
            MenuItem v_quickText = new MenuItem(LanguageXML.Strings[50], null, v_containerHeight, v_containerWidth, v_scale, Color.Black);
            MenuItem v_heavyText = new MenuItem(LanguageXML.Strings[51], null, v_containerHeight, v_containerWidth, v_scale, Color.Black);
            MenuItem v_jumpText = new MenuItem(LanguageXML.Strings[52], null, v_containerHeight, v_containerWidth, v_scale, Color.Black);

            v_helpTemplate.NewPosition(new Vector2(v_width * 0.102f, v_height * 0.102f));
            v_windowText.NewPosition(new Vector2(v_width * 0.237f, v_height * 0.237f));
            v_moveText.NewPosition(new Vector2(v_width * 0.368f, v_height * 0.237f));
            v_pauseText.NewPosition(new Vector2(v_width * 0.445f, v_height * 0.663f));
            v_quickText.NewPosition(new Vector2(v_width * 0.55f, v_height * 0.24f));
            v_dashText.NewPosition(new Vector2(v_width * 0.55f, v_height * 0.298f));
            v_mapText.NewPosition(new Vector2(v_width * 0.55f, v_height * 0.363f));
            v_heavyText.NewPosition(new Vector2(v_width * 0.55f, v_height * 0.423f));
            v_jumpText.NewPosition(new Vector2(v_width * 0.722f, v_height * 0.458f));

            // Indices 0 to 8 must line up with WINDOW through JUMP. For example, the map label
            // goes in at 4 (MAP) and the dash label at 5 (DASH), even though they were positioned
            // in a different order.
            m_menuItems.Add(v_helpTemplate);
            m_menuItems.Add(v_windowText);
            m_menuItems.Add(v_moveText);
            m_menuItems.Add(v_pauseText);
            m_menuItems.Add(v_mapText);
            m_menuItems.Add(v_dashText);
            m_menuItems.Add(v_quickText);
            m_menuItems.Add(v_heavyText);
            m_menuItems.Add(v_jumpText);

            v_containerHeight = (int)(v_height * 0.272f);
            v_containerWidth = (int)(v_width * 0.21f);
            // These lines undo the 0.8 factor and apply 0.65 of the title scale instead. At 1920
            // wide the page label then gets 0.65 * 1.2 = 0.78 and the image and text items get
            // 0.65.
            v_scale /= 0.8f;
            v_scale *= 0.65f;
            m_menuItems.Add(new MenuItem("", null, v_containerHeight, v_containerWidth, v_scale * 1.2f, v_textColor ));
            m_menuItems[ (int)Items.PAGE ].NewPosition(new Vector2( v_width * 0.5f, v_height * 0.825f ));
            // This label is overwritten by the ChangeScreen call at the end of LoadContent.
            m_menuItems[ (int)Items.PAGE ].NewText("Page " + (m_pageNum + 1).ToString() + "/5");
            m_menuItems.Add(new MenuItem("", null, v_containerHeight, v_containerWidth, v_scale, Color.Black));
            m_menuItems[ (int)Items.IMG_TOP ].NewPosition(new Vector2( v_width * 0.162f, v_height * 0.213f ));
            m_menuItems.Add(new MenuItem("", null, v_containerHeight, v_containerWidth, v_scale, Color.Black));
            m_menuItems[ (int)Items.IMG_BOT ].NewPosition(new Vector2( v_width * 0.184f, v_height * 0.509f ));
            m_menuItems.Add(new MenuItem("", null, v_containerHeight, v_containerWidth, v_scale, Color.Black));
            m_menuItems[ (int)Items.TXT_TOP ].NewPosition(new Vector2( v_width * 0.4f, v_height * 0.214f ));
            // The text blocks are left-aligned from their positions, unlike the centered labels.
            m_menuItems[ (int)Items.TXT_TOP ].TextCentered = false;
            m_menuItems.Add(new MenuItem("", null, v_containerHeight, v_containerWidth, v_scale, Color.Black));
            m_menuItems[ (int)Items.TXT_BOT ].NewPosition(new Vector2( v_width * 0.4f, v_height * 0.511f ));
            m_menuItems[ (int)Items.TXT_BOT ].TextCentered = false;

            // The glow takes the size and position of the WINDOW item, so it lines up with the
            // help template.
            m_arrowGlow = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/BaseHelpGlowBlue" ), m_menuItems[(int)Items.WINDOW].Height, m_menuItems[(int)Items.WINDOW].Width, v_scale, v_textColor);
            m_arrowGlow.NewPosition( m_menuItems[(int)Items.WINDOW].Position );

            // Moves from page 0 to page 1. This also plays the navigation sound as the screen
            // loads.
            ChangeScreen( true );
        }
        #endregion
        //UPDATE ALL ---------------------------------
#region UPDATE METHODS -------------//
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            float t_elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Alpha changes by 1.2 per second, so a full rise from 0 to 1 takes about 0.83 s. The
            // direction flips only after the value has reached or slightly passed 0 or 1.
            m_arrowGlowAlpha += (m_arrowGlowAlphaUp ? t_elapsed : -t_elapsed) * 1.2f;
            if( m_arrowGlowAlpha >= 1.0f ) { m_arrowGlowAlphaUp = false; }
            else if( m_arrowGlowAlpha <= 0.0f ) { m_arrowGlowAlphaUp = true; }
        }
        #endregion

        //INPUT ---------------------------------------
#region INPUT CONTROL --------------//
        public override void HandleInput(InputState input)
        {
            if (input.IsMenuLeft(ControllingPlayer))
            {
                ChangeScreen( false );
            }

            if (input.IsMenuRight(ControllingPlayer))
            {
                ChangeScreen( true );
            }

            PlayerIndex v_playerIndex;

            // We pass in our ControllingPlayer, which may either be null (to
            // accept input from any player) or a specific index. If we pass a null
            // controlling player, the InputState helper returns to us which player
            // actually provided the input. We pass that through to OnSelectEntry and
            // OnCancel, so they can tell which player triggered the event.
            if (input.IsMenuSelect( ControllingPlayer, out v_playerIndex ) && m_mouseHovering )
            {
                OnSelectEntry( (int)m_selectedEntry.X , (int)m_selectedEntry.Y, v_playerIndex);
            }
            if (input.IsMenuCancel(ControllingPlayer, out v_playerIndex))
            {
                OnCancel(v_playerIndex);
            }

            BackButtonDetect();
        }
        #endregion
        #region DRAW METHODS ---------------//
        public override void Draw( GameTime gameTime )
        {
            base.Draw(gameTime);
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // Additive blending adds the glow on top of whatever is already drawn.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            // Drawing twice in additive mode stacks the glow on itself, so it is brighter than one
            // draw at the same alpha.
            for( int k = 0; k < 2; k++ )
            {
                m_arrowGlow.Draw( ScreenManager, gameTime, TransitionAlpha * m_arrowGlowAlpha );
            }
            spriteBatch.End();
        }
        #endregion

#region HELPER METHODS -------------//
        protected void ChangeScreen( bool _right )
        {
            // The page is stepped first and wrapped afterward, so both directions share the same
            // wrap checks.
            m_pageNum += _right ? 1 : -1;

            ScreenManager.Navigated();
            // Wrapping sends page 5 to 0 and page -1 to 4.
            if( m_pageNum > SCREEN_NUM )
            {
                m_pageNum = 0;
            }
            else if( m_pageNum < 0 )
            {
                m_pageNum = SCREEN_NUM;
            }

            if( m_pageNum == 0 )
            {
                // The loop starts at 1, so the WINDOW template (index 0) stays visible on every
                // page. Only its texture changes.
                for (int s = 1; s < (int)Items.END; s++)
                {
                    // Page 0 shows indices 1 to 9 (the eight control labels plus the page label)
                    // and hides the image and text items from 10 to 13.
                    if (s < (int)Items.IMG_TOP)
                    {
                        m_menuItems[s].Visible = true;
                    }
                    else
                    {
                        m_menuItems[s].Visible = false;
                    }
                }

                m_menuItems[ (int)Items.WINDOW ].Texture = ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/Base/BaseHelp" );
            }
            else
            {
                for( int s = 1; s < (int)Items.END; s++ )
                {
                    // Pages 1 to 4 hide the control labels (1 to 8) and show the page label, both
                    // images and both text blocks.
                    if( s < (int)Items.PAGE )
                    {
                        m_menuItems[s].Visible = false;
                    }
                    else
                    {
                        m_menuItems[s].Visible = true;
                    }
                }

                // This maps page p to image 2p - 1: page 1 gives 1, page 2 gives 3, page 4 gives
                // 7. Each page shows images v_screenNum and v_screenNum + 1, so page 4 uses 7 and
                // 8.
                int v_screenNum = m_pageNum + ( m_pageNum - 1 ); // page 1 = image num 1 and page 2 =  image num 3

                m_menuItems[ (int)Items.WINDOW ].Texture = ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/Base/BaseHelpPlain" );
                m_menuItems[ (int)Items.IMG_TOP ].Texture = ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/Help/" + v_screenNum.ToString() );
                m_menuItems[ (int)Items.IMG_BOT ].Texture = ScreenManager.Game.Content.Load<Texture2D>( "Textures/Menus/Help/" + ( v_screenNum + 1 ).ToString() );
                // String indices follow the same pairing: page 1 uses 53 and 54, and page 4 uses
                // 59 and 60.
                m_menuItems[ (int)Items.TXT_TOP ].NewText( LanguageXML.Strings[ 53 + ( v_screenNum - 1 ) ] );
                m_menuItems[ (int)Items.TXT_BOT ].NewText( LanguageXML.Strings[ 54 + ( v_screenNum - 1 ) ] );
            }

            // m_pageNum is zero-based, so the label adds 1.
            m_menuItems[ (int)Items.PAGE ].NewText( "Page " + ( m_pageNum + 1 ).ToString() + "/5" );
        }
#endregion

#region EVENT HANDLERS -------------//
        void LeftClicked(object sender, PlayerIndexEventArgs e)
        {
            ChangeScreen( false );
        }

        void RightClicked(object sender, PlayerIndexEventArgs e)
        {
            ChangeScreen( true );
        }
#endregion
    }
#endregion //END HELPSCREEN ---------------------------------------------------------------------------------//
}
