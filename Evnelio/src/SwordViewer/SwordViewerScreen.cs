using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.SwordViewer
{
    /// <summary>
    /// Sword Viewer eS.Q
    /// </summary>
    class SwordViewerScreen : GameScreen
    {
        // Content
        public ContentManager Content; // The file containing content

        // Main
        public float DeltaTime; // The time between frames in seconds

        // Objects
        protected SpriteBatch m_spriteBatch; // The sprite batch
        protected Matrix m_world = Matrix.CreateTranslation(0, 0, 0); // Sets the world
        protected Vector3 m_camPos = new Vector3(0, 0, -6.0f);
        protected Vector3 m_camLookAt = new Vector3(0, 0, 1);
        protected Matrix m_view = Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, 90.0f), // Camera position
                                                    Vector3.Zero, // Camera look at
                                                    Vector3.Up); // Camera top part position
        protected Matrix m_projection; // The 3d perspective from the screen
        protected Viewport m_viewPort; // The viewport where the 3d resides.
        protected SwordView m_swordView; // The view of the sword that will be displayed

        /// <summary>
        /// Constructor.
        /// </summary>
        public SwordViewerScreen()
        {
        }
        /// <summary>
        /// Loads content.
        /// </summary>
        public override void LoadContent()
        {
            // Other code reaches this screen through Global.SwordViewer. Update only steps the
            // sword while that reference is set, and Destroy clears it.
            Global.SwordViewer = this;
            
            if (Content == null)
                Content = ScreenManager.Game.Content; // Set the Content.

            // Load the viewport and create data related to it.
            m_spriteBatch = new SpriteBatch(this.ScreenManager.GraphicsDevice); // Creates sprite batch

            // The 3D panel takes 21% by 64% of the screen, placed at 66% and 17%. For example, at
            // 1920×1080 it is 403×691 pixels at (1267, 183).
            m_viewPort = this.ScreenManager.GraphicsDevice.Viewport;
            m_viewPort.Width = (int)(this.ScreenManager.GraphicsDevice.Viewport.Width * 0.21f);
            m_viewPort.Height = (int)(this.ScreenManager.GraphicsDevice.Viewport.Height * 0.64f);
            m_viewPort.X = (int)(this.ScreenManager.GraphicsDevice.Viewport.Width * 0.66f);
            m_viewPort.Y = (int)(this.ScreenManager.GraphicsDevice.Viewport.Height * 0.17f);

            // The aspect ratio comes from the panel and not the full screen, so the sword is not
            // stretched inside the narrower viewport.
            m_projection = Matrix.CreatePerspectiveFieldOfView(
                                            MathHelper.ToRadians(45.0f), // Camera Angle
                                            m_viewPort.AspectRatio, // The aspect ratio of the game window
                                            0.5f, // How close the camera gets to the objects
                                            2000.0f); // How far away the camera can see
            // Create sword view
            if (Global.SwordView == null)
            {
                m_swordView = new SwordView();
                // The model index uses quest line 1 and the texture uses quest line 0. The asset
                // names are built by appending that level number.
                m_swordView.LoadModel(Content.Load<Model>("Models/Characters/Swords/obj_swords" + Global.QuestManager.GetQuestLineLevel(1)));
                m_swordView.LoadTexture(Content.Load<Texture2D>("Textures/Characters/Swords/tex_sword" + Global.QuestManager.GetQuestLineLevel(0)));
                Global.SwordView = m_swordView;
            }
            else
            {
                m_swordView = Global.SwordView;
                m_swordView.SetLevels(Global.QuestManager.GetPowerLevels());
            }
        }
        /// <summary>
        /// Unloads content.
        /// </summary>
        public override void UnloadContent()
        {
            m_spriteBatch.Dispose();
        }
        /// <summary>
        /// Destroys the object.
        /// </summary>
        public void Destroy()
        {
            Global.SwordViewer = null;
        }
        /// <summary>
        /// Update the screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            DeltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Update the view
            m_view = Matrix.CreateLookAt(m_camPos, m_camLookAt, Vector3.Up);

            if (Global.SwordViewer != null)
            {
                m_swordView.Update(gameTime);
            }
        }
        /// <summary>
        /// Draws the Sword Viewer.
        /// </summary>
        public override void Draw(GameTime _gameTime)
        {
            // The viewport and both render-state passes are local to this panel. The viewport is
            // restored afterwards so the rest of the menu draws full screen, but the blend and
            // depth states stay Additive and DepthRead.
            Viewport prev = ScreenManager.GraphicsDevice.Viewport; // Get the previous viewport to restore
            ScreenManager.GraphicsDevice.Viewport = m_viewPort;
            ScreenManager.GraphicsDevice.BlendState = BlendState.Opaque;
            ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            // The order is opaque first with depth writes, then alpha and additive with depth read
            // only, so effects are hidden behind the sword but do not hide each other.
            m_swordView.Draw(_gameTime);
            ScreenManager.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            m_swordView.DrawAlpha(_gameTime);
            ScreenManager.GraphicsDevice.BlendState = BlendState.Additive;
            m_swordView.DrawAdditive(_gameTime);

            ScreenManager.GraphicsDevice.Viewport = prev;
        }

        /// <summary>
        /// Gets the transform matrix.
        /// </summary>
        public Matrix World
        {
            get { return m_world; }
        }
        /// <summary>
        /// Gets the transform view.
        /// </summary>
        public Matrix View
        {
            get { return m_view; }
        }
        /// <summary>
        /// Gets the projection.
        /// </summary>
        public Matrix Projection
        {
            get { return m_projection; }
        }
        /// <summary>
        /// Gets/Sets the Sword View.
        /// </summary>
        public SwordView SwordView
        {
            set { m_swordView = value; }
            get { return m_swordView; }
        }
    }
}
