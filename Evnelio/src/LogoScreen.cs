/*
 * Shows the logo video as the first menu screen. Update starts playback and counts seconds. Either
 * the start button or six seconds calls EndLogoScreen, which pauses the video, begins the exit and
 * builds the shared sword viewer if none exists. When the screen is removed, RemovingScreen adds
 * PressStartScreen.
 */
namespace Evnelio {
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Media;
    using Evnelio.SwordViewer;


    internal class LogoScreen : MenuScreen {

        protected bool m_fadingIn = true;
        /// <summary>
        /// Despite its name, this counts seconds of game time from the screen's first Update;
        /// reaching 6 ends the screen.
        /// </summary>
        protected float m_fadeLerp;
        protected float m_fadeValue;

        protected Video m_video;
        protected VideoPlayer m_videoPlayer;
        protected Texture2D m_videoTexture;



        /// <summary>
        /// Empty title. The half-second transitions drive the TransitionAlpha used in Draw.
        /// </summary>
        public LogoScreen() : base("") {

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }




        public override void LoadContent() {
            base.LoadContent();

            if (Global.IsWideScreen) {
                m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/DravaVikStartLogo");
            }
            else {
                m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/DravaVikStartLogoSmall");
            }

            Viewport view = ScreenManager.GraphicsDevice.Viewport;
            int screenHeight = view.Height;
            int screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;

            float fontScale = screenWidth;
            fontScale /= 1920.0f;
            Color fontColour = new Color(255, 211, 0);
            fontScale *= 1.0f;

            m_video = ScreenManager.Game.Content.Load<Video>("Video/DravaVikAnimated");
            m_videoPlayer = new VideoPlayer();
            m_videoPlayer.Volume = 0.5f;
        }

        public override void HandleInput(InputState input) {

            PlayerIndex playerIndex;

            // Check for Start Button.
            if (input.IsMenuStart(ControllingPlayer, out playerIndex)) {
                
                EndLogoScreen();
            }
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Playback starts on the first Update and again whenever the player reports Stopped.
            // With looping off, the six-second timer, not the end of the video, decides when the
            // screen closes.
            if (m_videoPlayer.State == MediaState.Stopped) {
                m_videoPlayer.IsLooped = false;
                m_videoPlayer.Play(m_video);
            }


            m_fadeLerp += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (m_fadeLerp >= 6.0f) {
                //Video end
                EndLogoScreen();
            }


        }


        public override void Draw(GameTime gameTime) {

            GraphicsDevice device = ScreenManager.GraphicsDevice;

            SpriteBatch batch = ScreenManager.SpriteBatch;

            // Once the player stops, the last fetched frame stays in m_videoTexture and keeps
            // being drawn.
            if (m_videoPlayer.State != MediaState.Stopped) {
                m_videoTexture = m_videoPlayer.GetTexture();
            }

            Rectangle fullscreen;

            if (Global.IsWideScreen) {
                fullscreen = new Rectangle(ScreenManager.GraphicsDevice.Viewport.X, ScreenManager.GraphicsDevice.Viewport.Y, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);
            }
            else {
                // A full-height 16:9 rectangle is centred and overhangs both sides: a 640x480
                // viewport gives width 853 and x of -106.
                int width = (int)(ScreenManager.GraphicsDevice.Viewport.Height * (16.0f / 9.0f));
                fullscreen = new Rectangle((int)(ScreenManager.GraphicsDevice.Viewport.Width * 0.5f - width * 0.5f), ScreenManager.GraphicsDevice.Viewport.Y, width, ScreenManager.GraphicsDevice.Viewport.Height);
            }


            if (m_videoTexture != null) {
                // Drawing to the rectangle will stretch the 
                // video to fill the screen
                batch.Begin();
                // Tinting by TransitionAlpha fades the video with the screen transitions.
                batch.Draw(m_videoTexture, fullscreen, Color.White * TransitionAlpha);
                batch.End();
            }



        }



        /// <summary>
        /// Reached from both input and the timer. The null check builds the sword viewer only on
        /// the first call that finds none.
        /// </summary>
        protected void EndLogoScreen() {

            m_videoPlayer.Pause();
            ExitScreen();

            //create a sword stand on the standard screen
            if (Global.SwordView == null) {
                Global.SwordView = new SwordView();
                Global.SwordView.LoadModel(ScreenManager.Game.Content.Load<Model>("Models/Characters/Swords/obj_swords" + Global.QuestManager.GetQuestLineLevel(1).ToString()));
                Global.SwordView.LoadTexture(ScreenManager.Game.Content.Load<Texture2D>("Textures/Characters/Swords/tex_sword" + Global.QuestManager.GetQuestLineLevel(0).ToString()));
            }
        }

        protected override void RemovingScreen() {
            base.RemovingScreen();

            // Queues the next screen with no controlling player.
            ScreenManager.AddScreen(new PressStartScreen(), null);
        }
    }

}
