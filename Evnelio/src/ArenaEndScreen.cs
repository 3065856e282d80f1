/*
 * Shows an end-of-arena screen whose background depends on a gold flag and waits out a fixed
 * number of seconds while handling no input. Then, for an armory arena, it loads the main menu
 * directly. Otherwise it opens a message box whose text also follows the gold flag, and either
 * answer loads a VictoryScreen that carries the same flag. m_startedPopups makes that exit start
 * on only one Update.
 */
namespace Evnelio
{
    class ArenaEndScreen : MenuScreen
    {

        /// <summary>
        /// Seconds added up in Update, compared against m_overTime.
        /// </summary>
        protected float m_overTimer;
        protected bool m_gold;

        /// <summary>
        /// Set before branching, so the exit runs on the first Update after the timer passes
        /// m_overTime and never again.
        /// </summary>
        protected bool m_startedPopups;

        protected System.IAsyncResult m_keyboardResult;
        protected bool m_waitingForKeyboard;

        /// <summary>
        /// With &lt;= the timer must exceed five seconds, e.g. about 301 frames at 1/60 s each.
        /// </summary>
        protected float m_overTime = 5.0f;
        protected string m_swordName = "Brand";

        public ArenaEndScreen(bool _gold)
            : base("")
        {
            m_gold = _gold;
        }
        public override void LoadContent()
        {
            base.LoadContent();
            if(m_gold)
                m_bgTexture = ScreenManager.Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/Menus/Loadings/winFull");
            else
                m_bgTexture = ScreenManager.Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/Menus/Loadings/winHalf");

            int screenHeight;
            int screenWidth;
            float textScale;

            Microsoft.Xna.Framework.Graphics.Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;
            screenHeight = viewport.Height;
            screenWidth = this.ScreenManager.GraphicsDevice.Viewport.Width;
            // Text scale relative to a 1920-pixel width, e.g. 1280 wide gives about 0.667.
            textScale = (float)screenWidth;
            textScale /= 1920.0f;
            // Two empty-text items sized from 3% of the viewport, e.g. 32 for a height of 1080,
            // both placed three-quarters down.
            m_menuItems.Add(new MenuItem("", null, (int)(screenHeight * 0.03f), (int)(screenWidth * 0.03f), textScale, Microsoft.Xna.Framework.Color.White));
            m_menuItems[0].NewPosition(new Microsoft.Xna.Framework.Vector2(screenWidth * 0.5f, screenHeight * 0.75f));
            m_menuItems[0].TextCentered = false;
            m_menuItems.Add(new MenuItem("", null, (int)(screenHeight * 0.03f), (int)(screenWidth * 0.03f), textScale, Microsoft.Xna.Framework.Color.White));
            m_menuItems[1].NewPosition(new Microsoft.Xna.Framework.Vector2(screenWidth * 0.4f, screenHeight * 0.75f));
        }
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, bool otherScreenHasFocus,
                                                                       bool coveredByOtherScreen)
        {

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if(m_overTimer <= m_overTime)
            {
                m_overTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                if (!m_startedPopups)
                {
                    m_startedPopups = true;
                    // An armory arena skips both the message box and VictoryScreen.
                    if (!Global.QuestManager.ArmoryArena)
                    {
                        ArenaComplete();
                    }
                    else
                    {
                        LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new GameScreen[] {
                            new MainMenuScreen()                      
                        });
                    }
                }

            }
        }

        /// <summary>
        /// Empty and never calls the base, so this screen takes no input of its own.
        /// </summary>
        public override void HandleInput(InputState input)
        {

        }
        protected override void OnCancel(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {

            base.OnCancel(playerIndex);
        }

        protected void ArenaComplete()
        {
            MessageBoxScreen confirmArena = new MessageBoxScreen(m_gold?LanguageXML.Strings[149]:LanguageXML.Strings[148], false, 0, "");
            // Both events share one handler, so accepting or cancelling leads to the same
            // VictoryScreen.
            confirmArena.Accepted += ArenaEndConfirmed;
            confirmArena.Cancelled += ArenaEndConfirmed;
            ScreenManager.AddScreen(confirmArena, ControllingPlayer);
        }

        protected void ArenaEndConfirmed(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new GameScreen[]{
                new VictoryScreen(m_gold)}
                );
        }
    }

}
