/*
 * Shows a death screen with a randomly chosen background, then leaves to a loading screen for
 * either a village or the main menu. It leaves after a delay or when the player presses menu
 * select. LoadContent sets the background and title layout and ends the current gameplay. Update
 * counts toward the automatic exit, HandleInput lets the player skip it, and both go through
 * OnCancel.
 */
using Microsoft.Xna.Framework;

namespace Evnelio
{
    class DeathScreen : MenuScreen
    {
        protected float m_overTimer = 0;
        protected bool m_canceled = false;
        protected float m_overTime = 6;
        protected bool m_toVillage = true;

        public DeathScreen() : base("") { }
        public DeathScreen(bool _toVillage) : base("")
        {
            m_toVillage = _toVillage;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // The background texture name ends in the number returned by Global.Rand.Next(3).
            int file = Global.Rand.Next(3);
            m_bgTexture = ScreenManager.Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/Menus/Loadings/death" + file);

            int height = ScreenManager.GraphicsDevice.Viewport.Height;
            int width = ScreenManager.GraphicsDevice.Viewport.Width;

            // Title scale is the viewport width against a 1920-wide reference: a width of 1280
            // gives about 0.667, times 1.1 is about 0.733.
            float scaling = width;
            scaling /= 1920.0f;

            Color titleColor = new Color(255, 211, 0);

            m_titlePosition = new Vector2(width * 0.329f, height * 0.116f);
            // With Y zeroed, the origin is the horizontal middle of the title text, so the title
            // is centred on its position and hangs from its top edge.
            m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle) * 0.5f;
            m_titleOrigin.Y = 0;
            m_titleColor = titleColor;
            m_titleScale = scaling*1.1f;

            if (Global.Game != null)
                Global.Game.ExitGamePlay();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            m_overTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // m_canceled stops later updates from calling OnCancel again once the timer has passed
            // m_overTime, which is 6 seconds.
            if (m_overTimer >= m_overTime && !m_canceled)
            {
                OnCancel(ControllingPlayer.HasValue ? ControllingPlayer.Value : PlayerIndex.One);
            }
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
            PlayerIndex pIndex;
            if (input.IsMenuSelect(ControllingPlayer, out pIndex))
            {
                OnCancel(pIndex);
            }
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            m_canceled = true;
            ExitScreen();

            if (m_toVillage)
                LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new GameScreen[] { new VillageScreen(Global.GameLevel+3) });
            else
                LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new GameScreen[] { new MainMenuScreen() });

            
        }
    }
}
