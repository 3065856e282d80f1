/*
 * Keeps an ordered list of GameScreen objects as a stack, loads shared fonts, sounds and overlay
 * sprites, and drives each frame's update and draw for the game. Update walks a copy of the list
 * from the last (topmost) screen down. Only the first active screen receives input, and every
 * screen below a non-popup active screen is told it is covered. Draw renders the non-hidden
 * screens from first to last, then draws a fading loading rotator and a music popup over them.
 * Screens added before Initialize load their content in LoadContent, and screens added later load
 * it immediately. If the save device is not ready, or checking it throws, ReturnToStart resets the
 * stack.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
#region SCREENMANAGER---------------------------------------------------------------------------------------------//
    public class ScreenManager : DrawableGameComponent
    {
        /// <summary>
        /// LoadLanguage uses the numeric value as an index into the loaded string sets, so the
        /// order must match the content file.
        /// </summary>
        public enum AvailableLanguages
        {
            ENGLISH,
            FRENCH,
        }

        #region VARIABLES -------------//
        /// <summary>
        /// Refreshed at the start of every Update so other code can read the current frame's time.
        /// </summary>
        public GameTime LastGameTime;
        /// <summary>
        /// True from StartLoadingRotator until DrawLoadingRotator sees the rotator's alpha fade
        /// back to zero.
        /// </summary>
        public bool isLoadingRotator = false;

        // Input state.
        public InputState input;
        public PlayerIndex? ControllingPlayer;

        // Rendering resources.
        SpriteBatch spriteBatch;
        SpriteFont font;
        SpriteFont fontBold;
        SpriteFont fontItalic;
        SpriteFont fontArial;
        Texture2D blankTexture;

        // A list of active gamescreens.
        List<GameScreen> screens = new List<GameScreen>();

        // A temporary list of screens, 
        // because ruining iterators = BAD.
        List<GameScreen> screensToUpdate = new List<GameScreen>();

        /// <summary>
        /// Set in Initialize. Until then, AddScreen, RemoveScreen, RemoveAllScreensBut and
        /// ReturnToStart skip loading or unloading content.
        /// </summary>
        bool isInitialized;

        // Generic trace output.
        bool traceEnabled;
        protected MenuItem m_musicPopup;
        /// <summary>
        /// Progress from m_startMusicAlpha to m_endMusicAlpha. It starts at 1, so with the default
        /// start of 3 and end of 0 the popup begins at alpha 0.
        /// </summary>
        protected float m_musicPopupAlphaLerp = 1.0f;
        protected float m_musicPopupAlpha;
        protected float m_startMusicAlpha = 3f;
        protected float m_endMusicAlpha = 0f;
        protected float m_musicPopupAlphaSpeed = 2.0f;
        protected float m_musicPopupTimer;
        /// <summary>
        /// Seconds the popup stays up, counted from MusicPopup, before the fade-out begins.
        /// </summary>
        protected float m_musicPopupTime = 4.0f;
        protected bool m_musicPoppedUp;

        protected MenuItem m_loadingRotator;
        protected float m_rotatorAlpha;
        /// <summary>
        /// Direction of the rotator fade: true rises toward 1 and false falls toward 0.
        /// </summary>
        protected bool m_rotatorFadingIn;

        protected SoundEffect m_sfxAccept;
        protected SoundEffect m_sfxCancel;
        protected SoundEffect m_sfxNavigate;

        public bool ShowCursor = false;
        protected Texture2D m_mouseTexture;
        protected Rectangle m_mouseRec;

        #endregion

        #region PROPERTIES ------------//
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public SpriteFont Font
        {
            get { return font; }
        }

        public SpriteFont FontItalic
        {
            get { return fontItalic; }
        }

        public SpriteFont FontBold
        {
            get { return fontBold; }
        }

        public SpriteFont FontArial
        {
            get { return fontArial; }
        }

        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }
        #endregion

        #region CONSTRUCTOR/INITIALIZE --------------//
        public ScreenManager( Game game )
            : base( game )
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            Global.ScreenManager = this;
            input = new InputState();
            isInitialized = true;
            Global.Player = new Player();
        }


        protected override void LoadContent()
        {
            ContentManager content = Game.Content;

            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Check res - is it the small res or the HD res?
            int v_height = spriteBatch.GraphicsDevice.Viewport.Height;
            int v_width = spriteBatch.GraphicsDevice.Viewport.Width;
            
            // Store this info for the rest of the game to use.
            Global.IsLowRez = (v_width == 640);

            // Now, specify the right font based off of the above.
            if( !Global.IsLowRez )
            {
                font = content.Load<SpriteFont>("Fonts/Kingthings");
                fontBold = content.Load<SpriteFont>("Fonts/KingthingsBold");
                fontItalic = content.Load<SpriteFont>("Fonts/KingthingsItalic"); 
            }
            else
            {
                font = content.Load<SpriteFont>("Fonts/Arial"); 
                fontBold = content.Load<SpriteFont>("Fonts/ArialBold");
                fontItalic = content.Load<SpriteFont>("Fonts/Arial");
            }
            
            // SPECIAL FONT LOAD!!! LOAD IT!
            fontArial = content.Load<SpriteFont>("Fonts/Arial");

            // Set  the line spacing.
            font.LineSpacing = 60;
            fontBold.LineSpacing = 60;
            fontItalic.LineSpacing = 60;
            fontArial.LineSpacing = 60;

            // Used only by FadeBackBufferToBlack, which tints it black.
            blankTexture = content.Load<Texture2D>( "Textures/Castle/tex_cas_gear" );

            // Tell each of the screens to load their content.
            foreach (GameScreen screen in screens)
            {
                // Loads content for screens that were added before Initialize, since AddScreen
                // skipped loading for them.
                screen.LoadContent();
            }

            // Load sound effects
            m_sfxAccept = content.Load<SoundEffect>( "Audio/Sounds/sfx_menu_accept" );
            m_sfxCancel = content.Load<SoundEffect>( "Audio/Sounds/sfx_menu_cancel" );
            m_sfxNavigate = content.Load<SoundEffect>( "Audio/Sounds/sfx_menu_navigation" );

            // Load loading rotator
            v_height = GraphicsDevice.Viewport.Height;
            v_width = GraphicsDevice.Viewport.Width;
            // Overlays use 60% of the 1920-based scale, e.g. 1280 / 1920 * 0.6 = 0.4 at 1280 wide.
            float v_scale = (float)GraphicsDevice.Viewport.Width;
            v_scale /= 1920.0f;
            v_scale *= 0.6f;
            m_musicPopup = new MenuItem("", Game.Content.Load<Texture2D>("Textures/Menus/HudMusic"), (int)(v_height * 0.11f*1.25f), (int)(v_width * 0.228f*1.25), v_scale, new Color(210, 210, 210));
            m_musicPopup.NewPosition(new Vector2(v_width * 0.673f, v_height * 0.79f));
            m_musicPopup.TextCenteredOnImage = true;
            // The rotator box is a square 20% of the viewport height on each side.
            m_loadingRotator = new MenuItem( "", Game.Content.Load<Texture2D>( "Textures/Effects/tex_timeCircleFX" ), (int)(v_height * 0.20f), (int)(v_height * 0.20f), v_scale, Color.Black );
            m_loadingRotator.NewPosition( new Vector2( v_width * 0.85f , v_height * 0.7f ) );
            // Centering the origin makes the rotator spin about its middle rather than a corner.
            m_loadingRotator.CenterOrigin();
        }
		
		public virtual void LoadLanguage( AvailableLanguages _language )
		{
			// Loads every language's strings, then passes only the set at the chosen enum index to
			// LanguageXML.
			XMLGameLibrary.Strings[] v_languages = Game.Content.Load<XMLGameLibrary.Strings[]>( "XML/Strings" );
            LanguageXML.LoadStrings( v_languages[ (int)_language ].LanguageStrings , (int)_language );

		}

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }

            // Unload player
            Global.Player.Destroy();
        }
        #endregion


        //UPDATE ALL ---------------------------------
        #region UPDATE METHODS -----------//
        /// <summary>
        /// Allows each screen to run logic.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            LastGameTime = gameTime;

            // Read the keyboard and gamepad.
            input.Update();

            // Make a copy of the master screen list, to avoid confusion if
            // the process of updating one screen adds or removes others.
            screensToUpdate.Clear();

            // Do various loopy loops to handle input n' stuff.
            foreach (GameScreen screen in screens)
                screensToUpdate.Add(screen);

            // When the game window is inactive, this starts as true, so no screen receives input
            // this frame.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            // Popping from the end visits the topmost screen first. RemoveScreen also removes from
            // this copy, so a screen removed during the loop is not updated afterward.
            while (screensToUpdate.Count > 0)
            {
                // Get the topmost screen
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                // Every screen is updated, including covered ones, so they can transition on or
                // off.
                screen.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Only screens transitioning on or already active can take input or cover the
                // screens below them.
                if( screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active )
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);
                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                    {
                        coveredByOtherScreen = true;
                    }
                }
            }

            // Trace screens for debugging... woo.
            if ( traceEnabled )
            {
                TraceScreens();              
            }

            // update music popup (I mean, you gotta)
            UpdateMusicPopup( gameTime );

            // Have a failsafe... for this whole Storage thing!
            try
            {
                // If the save device exists but is not ready, or the check throws, the game resets
                // to the start screen.
                if( Global.SaveDevice != null && !Global.SaveDevice.IsReady )
                {
                    ReturnToStart();
                }
            }
            catch
            {
                ReturnToStart();
            }
        }

        private void UpdateMusicPopup( GameTime gameTime )
        {
            // The alpha is computed before the lerp advances. After MusicPopup (lerp 0, start 0,
            // end 3), it rises from 0 toward 3 over about one second.
            m_musicPopupAlpha = MathHelper.Lerp( m_startMusicAlpha , m_endMusicAlpha , m_musicPopupAlphaLerp );

            if( m_musicPopupAlphaLerp < 1.0f )
            {
                m_musicPopupAlphaLerp += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            if( m_musicPopupTimer < m_musicPopupTime )
            {
                m_musicPopupTimer+= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else if( m_musicPoppedUp )
            {
                m_musicPopupAlphaLerp = 0.0f;
                m_startMusicAlpha = 3.0f;
                m_endMusicAlpha = 0.0f;
                m_musicPoppedUp = false;
            }
        }
        #endregion

        #region HELPER METHODS -----------//
        void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in screens)
            {
                screenNames.Add(screen.GetType().Name);
            }

        }
        #endregion

        #region DRAW METHODS -------------//
        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Screens draw in list order, so later screens are drawn over earlier ones.
            foreach (GameScreen screen in screens)
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;

                screen.Draw(gameTime);
            }

            // Overlay drawing holds Global.SpritebatchLock so it does not overlap other code that
            // takes the same lock.
            lock( Global.SpritebatchLock )
            {
                DrawLoadingRotator( gameTime );

                // The music popup is drawn only when no loading screen is set, and any exception
                // it throws is ignored.
                if( Global.LoadingScreen == null )
                {
                    try
                    {
                        // Popup music text
                        SpriteBatch.Begin();
                        m_musicPopup.Draw(this, gameTime, m_musicPopupAlpha);
                        SpriteBatch.End();
                    }
                    catch
                    { }
                }
            }
        }

        protected void DrawLoadingRotator( GameTime gameTime )
        {
            // Spins at 1 radian per second. Alpha moves 2 per second, so a full fade in or out
            // takes about 0.5 s.
            m_loadingRotator.Rotation += (float)gameTime.ElapsedGameTime.TotalSeconds * 1.0f;
            if( m_rotatorFadingIn && m_rotatorAlpha < 1.0f )
            {
                m_rotatorAlpha += (float)gameTime.ElapsedGameTime.TotalSeconds * 2f;
            }
            else if( !m_rotatorFadingIn && m_rotatorAlpha > 0.0f )
            {
                m_rotatorAlpha -= (float)gameTime.ElapsedGameTime.TotalSeconds * 2f;
            }
            else if( m_rotatorAlpha <= 0.0f )
            {
                isLoadingRotator = false;
            }

            // Returns before any drawing if the device is missing or disposed; the rotation and
            // alpha have still advanced this frame.
            if( GraphicsDevice == null || GraphicsDevice.IsDisposed )
            {
                return;
            }

            try
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                m_loadingRotator.Draw(this, gameTime, m_rotatorAlpha);
                spriteBatch.End();
            }
            catch { }
        }

        #endregion

        #region PUBLIC METHODS --------//
        public void AddScreen( GameScreen screen, PlayerIndex? controllingPlayer )  // Default
        {
            AddScreen( screen, controllingPlayer, false );
        }

        /// <summary>
        /// Sets the controlling player, owner and IsExiting, then loads content if Initialize has
        /// run. With _atBeginning the screen goes to index 0, the bottom of the stack, so it is
        /// drawn first and updated last.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer, bool _atBeginning )
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (isInitialized)
            {
                screen.LoadContent();
            }

            if( !_atBeginning )
            {
                screens.Add(screen);
            }
            else
            {
                screens.Insert(0, screen);
            }
        }

        /// <summary>
        /// Removing from the update copy as well keeps a screen removed mid-update from being
        /// updated later in the same loop.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            // If we have a graphics device, tell the screen to unload content.
            if (isInitialized)
            {
                screen.UnloadContent();
            }

            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// Unloads and removes every screen except _screen. Before Initialize, nothing is removed.
        /// </summary>
        public void RemoveAllScreensBut( GameScreen _screen )
        {
            // If we have a graphics device, tell the screen to unload content.
            if (isInitialized)
            {
                for(int k = 0; k < screens.Count; k++ )
                {
                    if( _screen != screens[ k ] )
                    {
                        GameScreen v_screen = screens[ k ];
                        v_screen.UnloadContent();
                        screens.Remove( v_screen );
                        screensToUpdate.Remove( v_screen );
                        // Stepping k back compensates for the list shifting left after Remove, so
                        // the next screen is not skipped.
                        k--;
                    }
                }
            }

        }

        /// <summary>
        /// Clears the main list only. It does not unload content or touch the update copy.
        /// </summary>
        public void ResetScreens()
        {
            screens.Clear();
        }

        /// <summary>
        /// Returns a new array, so callers can iterate it while screens are added or removed.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }


        /// <summary>
        /// An alpha of 0.5 darkens the whole viewport halfway, and 1 makes it fully black.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();
            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * alpha);
            spriteBatch.End();
        }
        #endregion// END PUBLIC METHODS ------//

        #region SOUND EFFECT METHODS -------------//
        /// <summary>
        /// The sound plays at the global sound volume with no pitch or pan change, and is skipped
        /// if the effect has been disposed.
        /// </summary>
        public void Accepted()
        {
            if( !m_sfxAccept.IsDisposed )
            {
                m_sfxAccept.Play( Global.SoundVolume, 0.0f, 0.0f );
            }
        }

        public void Canceled()
        {
            if( !m_sfxCancel.IsDisposed )
            {
                m_sfxCancel.Play(Global.SoundVolume, 0.0f, 0.0f);
            }
        }

        public void Navigated()
        {
            if( !m_sfxNavigate.IsDisposed )
            {
                m_sfxNavigate.Play(Global.SoundVolume, 0.0f, 0.0f);
            }
        }

        #endregion

        /// <summary>
        /// Does nothing unless Global.MusicPopupOn is set. Otherwise it shows the song and author
        /// on two lines, restarts the display timer and starts the fade-in.
        /// </summary>
        public void MusicPopup( string _song , string _author )
        {
            if( Global.MusicPopupOn )
            {
                m_musicPopup.NewText( _song + "\nby " + _author );
                m_musicPopupTimer = 0.0f;
                m_musicPopupAlphaLerp = 0.0f;
                m_startMusicAlpha = 0.0f;
                m_endMusicAlpha = 3f;
                m_musicPoppedUp = true;
            }
        }

        public void StartLoadingRotator()
        {
            isLoadingRotator = true;
            m_rotatorFadingIn = true;
        }

        /// <summary>
        /// Starts the fade-out only; isLoadingRotator clears later, once the alpha reaches zero.
        /// </summary>
        public void EndLoadingRotator()
        {
            m_rotatorFadingIn = false;
        }

        /// <summary>
        /// True if any screen in the stack is exiting.
        /// </summary>
        public bool IsAScreenExiting()
        {
            bool v_result = false;
            foreach( GameScreen screen in screens )
            {
                if( screen.IsExiting )
                {
                    v_result = true;
                }
            }

            return( v_result );
        }

        /// <summary>
        /// Unloads and clears every screen (when initialized) and drops the save device. It then
        /// pushes a press-start screen with a message box above it and begins fading out the
        /// loading rotator.
        /// </summary>
        public void ReturnToStart()
        {
            if (isInitialized)
            {
                for (int i = 0; i < screens.Count; i++)
                {
                    screens[i].UnloadContent();
                }
                screens.Clear();
                screensToUpdate.Clear();
            }
            Global.SaveDevice = null;
            AddScreen(new PressStartScreen(), null);
            MessageBoxScreen messageBox = new MessageBoxScreen(LanguageXML.Strings[8], false);
            AddScreen(messageBox, null);
            EndLoadingRotator();
        }
    }
#endregion //END SCREENMANAGER --------------------------------------------------------------------------------//
}
