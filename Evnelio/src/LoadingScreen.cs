/*
 * Shows a popup screen between screen changes and adds the target screens once the old ones have
 * left. Load tells every current screen to exit and adds this one; Update then adds the target
 * screens a single time, after Draw finds this screen active and alone in the manager or after
 * more than 3 seconds of its own transition off. A fast load removes itself on that same frame,
 * while a slow load registers in Global.LoadingScreen, starts a worker thread that swaps the quote
 * every 10 seconds, and draws background, quote, bar and a spinning rotator from Draw until
 * EndLoading stops the thread and removes it.
 */
#region Using Statements
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Diagnostics;
#endregion

namespace Evnelio
{
    internal class LoadingScreen : GameScreen
    {
        /// <summary>
        /// Created only for slow loads; fast loads leave it null, which EndLoading checks.
        /// </summary>
        private Thread m_backgroundThread;
        /// <summary>
        /// Unsignalled until EndLoading sets it; a manual-reset event then stays set, ending the
        /// worker's wait loop.
        /// </summary>
        private EventWaitHandle m_backgroundThreadExit;
        /// <summary>
        /// Copy of the main GameTime when the worker starts, the base for the worker's total time.
        /// </summary>
        private GameTime m_loadStartTime;
        private TimeSpan m_threadTotalTime;

        protected Texture2D m_bgTexture;
        protected Rectangle m_bgRectangle;
        protected MenuItem m_loadingQuote;
        protected MenuItem m_loadingBar;
        protected MenuItem m_loadingBg;
        protected MenuItem m_loadingRotator;
        protected float m_loadingBarWidth;
        protected bool m_loadingDone;
        protected float m_loadRotation;
        protected float m_transitionOffTimer;
        protected float m_quoteSwitchTimer;
        protected bool m_readyToExit = false; 

        private bool loadingIsSlow;
        /// <summary>
        /// Set by Draw or by the transition-off timer; it opens the one-time load step in Update.
        /// </summary>
        private bool otherScreensAreGone;

        private GameScreen[] screensToLoad;

        #region Initialization

        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            IsPopup = true;
            IsLoading = true;
            ScreenState = ScreenState.Hidden;

            TransitionOnTime = TimeSpan.FromSeconds(0.3);
            TransitionOffTime = TimeSpan.FromSeconds(100.3);

            if (loadingIsSlow)
            {
                ThreadStart threadStart = new ThreadStart(BackgroundWorkerThread);
                m_backgroundThread = new Thread(threadStart);
                // The worker ends with the game, even if the game closes during the load.
                m_backgroundThread.IsBackground = true;

                m_backgroundThreadExit = new ManualResetEvent(false);
            }
        }
        /// <summary>
        /// Loads the background, quote, loading bar and rotator content
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            // Next(12) yields 0 to 11, choosing one of twelve numbered background textures.
            int randNum = Global.Rand.Next(12);
            m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Loadings/loading" + randNum);
            m_bgRectangle = new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);

            Viewport viewPort = ScreenManager.GraphicsDevice.Viewport;
            int height = ScreenManager.GraphicsDevice.Viewport.Height;
            int width = ScreenManager.GraphicsDevice.Viewport.Width;
            int itemHeight = (int)(height * 0.159f);
            int itemWidth = (int)(width * 0.095f);
            // Scale is width over 1920 times 0.7; a 1280-wide viewport gives 1280 / 1920 * 0.7,
            // about 0.47.
            float scale = width;
            scale /= 1920.0f;

            Color textColor = new Color(255, 211, 0);

            scale *= 0.7f;
            // Only slow loads build the quote, bar, panel and rotator; fast loads never draw them,
            // since Draw and DrawLoading both check loadingIsSlow.
            if (loadingIsSlow)
            {

                int value = 174;
                // Random.Next(n) returns 0 to n-1, so the quote index runs from 174 to the
                // second-to-last string; with 200 strings, Next(25) gives 174 to 198. Fewer than
                // 175 strings makes the bound negative, which Next rejects.
                value += Global.Rand.Next(LanguageXML.Strings.Length - 1 - value);

                m_loadingQuote = new MenuItem(LanguageXML.Strings[value], null, itemHeight, itemWidth, scale, textColor);
                m_loadingQuote.NewPosition(new Vector2(width * 0.5f, height * 0.83f));

                itemHeight = (int)(height * 0.083f * 0.75f);
                itemWidth = (int)(width * 0.205f * 0.75f);
                // Full bar width, kept so SetLoadingBar can size the bar as a fraction of it.
                m_loadingBarWidth = itemWidth;

                // Created with width 0; SetLoadingBar then sets it to 5% of the full width.
                m_loadingBar = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/hud_healthBarSimple"), itemHeight, 0, scale, textColor);
                m_loadingBar.NewPosition(new Vector2(width * 0.422f, height * 0.706f));
                SetLoadingBar(0.05f);


                itemHeight = (int)(height * 0.21f * 0.75f);
                itemWidth = (int)(width * 0.309f * 0.75f);
                m_loadingBg = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/LoadingBarMenu"), itemHeight, itemWidth, scale, textColor);
                m_loadingBg.NewPosition(new Vector2(width * 0.383f, height * 0.657f));

                itemHeight = (int)(height * 0.2f);
                // Both sides come from height, keeping the rotator square.
                itemWidth = (int)(height * 0.2f);
                m_loadingRotator = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_timeCircleFX"), itemHeight, itemWidth, scale, textColor);
                m_loadingRotator.NewPosition(new Vector2(width * 0.85f, height * 0.7f));
                m_loadingRotator.CenterOrigin();


            }

        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // If all the previous screens have finished transitioning
            // off, it is time to actually perform the load.
            if (otherScreensAreGone && !m_loadingDone)
            {
                // A fast load removes this screen on the same frame the target screens are added.
                if (!loadingIsSlow)
                {
                    ScreenManager.RemoveScreen(this);
                }
                else
                {
                    // Published so ExitLoading can remove it through Global.LoadingScreen.
                    Global.LoadingScreen = this;

                    if (m_backgroundThread != null)
                    {
                        // Copied so the worker thread's GameTime continues from the time the load
                        // began; the game goes on changing its own GameTime object.
                        m_loadStartTime = new GameTime(gameTime.TotalGameTime, gameTime.ElapsedGameTime);
                        m_backgroundThread.Start();
                    }
                }

                // Null entries in screensToLoad are skipped.
                foreach (GameScreen screen in screensToLoad)
                {
                    if (screen != null)
                    {
                        ScreenManager.AddScreen(screen, ControllingPlayer, false);
                    }
                }

                // Keeps this block from running again on later frames.
                m_loadingDone = true;

                // Once the load has finished, we use ResetElapsedTime to tell
                // the  game's timing mechanism that we have just finished
                // a very long frame, and that it should not try to catch up.
                ScreenManager.Game.ResetElapsedTime();
            }

            // Second trigger for the load: more than 3 seconds in TransitionOff also counts as the
            // other screens being gone.
            if (ScreenState == ScreenState.TransitionOff)
            {
                m_transitionOffTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_transitionOffTimer > 3.0f)
                {
                    otherScreensAreGone = true;
                }
            }


        }



        public override void HandleInput(InputState input)
        {
        }

        #endregion

        private void BackgroundWorkerThread()
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });

            // Establish precise timestamp, don't use XNA provided timing
            long lastTime = Stopwatch.GetTimestamp();
            // WaitOne returns false after a 33 ms timeout, giving about 30 ticks a second, and
            // true once the exit event is set, which ends the loop.
            while (!m_backgroundThreadExit.WaitOne(33))
            {
                GameTime gameTime = GetGameTime(ref lastTime);
                ThreadUpdate(gameTime);
            }
        }

        public void ThreadUpdate(GameTime _gameTime)
        {
            // Resetting to 0 rather than subtracting 10 drops any overshoot, so quotes change
            // every 10 seconds or slightly more.
            m_quoteSwitchTimer += (float)_gameTime.ElapsedGameTime.TotalSeconds;
            if (m_quoteSwitchTimer >= 10)
            {
                m_quoteSwitchTimer = 0;
                NewLoadingQuote();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // The load begins only when this screen is active and is the manager's only screen.
            if (ScreenState == ScreenState.Active && ScreenManager.GetScreens().Length == 1)
                otherScreensAreGone = true;

            // OpenGL draws from the main thread only, so a slow load's animation is drawn here.
            if (loadingIsSlow)
                DrawLoadAnimation(gameTime);
        }

        public void DrawLoadAnimation(GameTime gameTime)
        {
            // Turns one radian per second of frame time; this runs even when the device check
            // below returns early.
            m_loadingRotator.Rotation += (float)gameTime.ElapsedGameTime.TotalSeconds * 1.0f;
            if (ScreenManager.GraphicsDevice == null || ScreenManager.GraphicsDevice.IsDisposed)
                return;
            try
            {
                // Drawing happens under Global.SpritebatchLock, and any exception from it is
                // discarded, so that frame just ends without the status window.
                lock (Global.SpritebatchLock)
                {
                    //Draw status window
                    DrawLoading(gameTime);
                }
            }
            catch { }
        }

        protected void DrawLoading(GameTime gameTime)
        {
            if (loadingIsSlow)
            {
                GraphicsDevice graphicsDevice = ScreenManager.GraphicsDevice;
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont spriteFont = ScreenManager.Font;

                // First batch uses default blending for background, quote, panel and bar, drawn in
                // that order so the bar sits over its panel.
                spriteBatch.Begin();
                if (m_bgTexture != null)
                {
                    spriteBatch.Draw(m_bgTexture, m_bgRectangle, Color.White * TransitionAlpha);
                }

                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
                Vector2 viewPortSize = new Vector2(viewport.Width, viewport.Height);

                Vector2 position = viewPortSize;

                position.X *= 0.80f;
                position.Y *= 0.10f;

                Color color = Color.White * TransitionAlpha;

                m_loadingQuote.Draw(ScreenManager, gameTime, TransitionAlpha);

                m_loadingBg.Draw(ScreenManager, gameTime, TransitionAlpha);

                m_loadingBar.Draw(ScreenManager, gameTime, TransitionAlpha);

                spriteBatch.End();

                // Second batch draws the rotator additively.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

                m_loadingRotator.Draw(ScreenManager, gameTime, TransitionAlpha);

                spriteBatch.End();

            }
        }

        public static void Load(ScreenManager screenManager, bool loadingIsSlow,
                                PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            // Create and activate the loading screen.
            LoadingScreen loadingScreen = new LoadingScreen(screenManager,
                                                            loadingIsSlow,
                                                            screensToLoad);

            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }

        public void SetLoadingBar(float _multiplier)
        {
            // Width is the full width times the fraction, truncated; full 300 at 0.5 gives 150.
            m_loadingBar.Width = (int)(m_loadingBarWidth * _multiplier);
            m_loadingBar.NewPosition(m_loadingBar.Position);
        }

        public void EndLoading()
        {
            // Setting the event then Join waits for the worker's current tick to finish before the
            // screen is removed; with no live worker it goes straight to ExitLoading.
            if (m_backgroundThread != null && m_backgroundThread.IsAlive)
            {
                m_backgroundThreadExit.Set();
                m_backgroundThread.Join();
            }
            ExitLoading();
        }

        public void ExitLoading()
        {
            // Removes the screen held in Global.LoadingScreen, not necessarily this instance, and
            // then clears the field.
            ScreenManager.RemoveScreen(Global.LoadingScreen);
            Global.LoadingScreen = null;
        }

        private GameTime GetGameTime(ref long lastTime)
        {
            long now = Stopwatch.GetTimestamp();
            long elapsedTicks = now - lastTime;
            lastTime = now;
            // long to TimeSpan: 100ns per tick
            TimeSpan elapsedTime = TimeSpan.FromTicks(elapsedTicks * 10000000L / Stopwatch.Frequency);
            m_threadTotalTime += elapsedTime;

            // Total time is the load start plus all time the worker has measured.
            return new GameTime(m_loadStartTime.TotalGameTime + m_threadTotalTime, elapsedTime);
        }

        public void NewLoadingQuote()
        {
            bool newText = false;

            // Redraws until the pick differs from the current quote, so the candidate range must
            // hold at least two distinct strings for the loop to end.
            while (!newText)
            {
                int value = 174;
                value += Global.Rand.Next(LanguageXML.Strings.Length - 1 - value);
                if (LanguageXML.Strings[value] != m_loadingQuote.Text)
                {
                    m_loadingQuote.NewText(LanguageXML.Strings[value]);
                    newText = true;
                }
            }
        }
    }
}
