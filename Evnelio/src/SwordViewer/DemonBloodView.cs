/*
 * Sword-viewer effect that trails three demon particle systems along the sword and draws a
 * darkness billboard with a scrolling texture. The constructor builds each system with its own
 * emitter and one slot in each of the three parallel position and amplitude lists, then loads the
 * billboard model, its texture and a private copy of the scrolling effect. Update follows the
 * sword, moves the emitters, scrolls the texture and ends with Power.Update so LateInit runs once;
 * DrawAlpha draws the particles before the billboard. The level sets the billboard colour and
 * whether the emitters produce anything.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Evnelio.Particles;

namespace Evnelio.SwordViewer
{
    /// <summary>
    /// Demon blood
    /// </summary>
    class DemonBloodView : Power
    {
        protected const int TENDRILS_PER_SECOND = 70;
        /// <summary>
        /// Emission rate given to every emitter: 5 for any non-zero level, otherwise 0.
        /// </summary>
        protected int m_particlesPerSecond;

        /// <summary>
        /// Particle emitters
        /// </summary>
        protected List<ParticleEmitter> m_tendrilEmitters = new List<ParticleEmitter>();

        protected DemonFX1 m_demonFX1;
        protected DemonFX2 m_demonFX2;
        protected DemonFX3 m_demonFX3;

        /// <summary>
        /// These three lists run parallel to m_tendrilEmitters: index e in each one belongs to
        /// emitter e.
        /// </summary>
        protected List<Vector3> m_fxPosition = new List<Vector3>();
        protected List<Vector3> m_fxBasePosition = new List<Vector3>();
        protected List<float> m_fxAmplitude = new List<float>();
        protected float m_fxLerpValue;

        // Billboard
        protected Model m_model;
        protected Texture2D m_texture;
        protected Effect m_effect;
        protected Vector4 m_color;
        protected Vector2 m_position;
        protected Vector2 m_lastPosition;
        protected Vector3 m_position3d;
        protected Matrix m_rotationMatrix;
        /// <summary>
        /// Texture scroll offset, advanced by m_textureSpeed on each Update and reset to zero once
        /// its Y reaches m_textureMax.Y.
        /// </summary>
        protected Vector2 m_textureCoords = Vector2.Zero;
        /// <summary>
        /// Texture speed
        /// </summary>
        protected Vector2 m_textureSpeed = new Vector2(0, 1);
        protected Vector2 m_textureMax = new Vector2(0, 1);

        /// <summary>
        /// Grey level for each power level 0–5, copied into all four colour components; levels 0
        /// and 1 give an all-zero colour, and a level outside 0–5 throws.
        /// </summary>
        protected float[] COLORS = { 0f, 0f, 0.4f, 0.6f, 0.8f, 1f};
        

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_level"></param>
        /// <param name="_refine"></param>
        public DemonBloodView(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;
            m_color = new Vector4(COLORS[m_level]);

            if (this.Level != 0)
            {
                // m_particlesPerSecond keeps its default 0 for level 0, so those emitters are
                // built with no emission.
                m_particlesPerSecond = 5;
            }

            // Demon FX shit
            m_demonFX1 = new DemonFX1(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_demonFX1.DrawOrder = 0;
            m_demonFX1.Initialize();
            // The emitter starts at m_position3d, which is still zero here; UpdateParticles moves
            // it onto the sword every frame.
            m_tendrilEmitters.Add(new ParticleEmitter(m_demonFX1, m_particlesPerSecond, m_position3d));
            m_fxPosition.Add(Vector3.Zero);
            m_fxBasePosition.Add(Vector3.Zero);
            m_fxAmplitude.Add(0);

            m_demonFX2 = new DemonFX2(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_demonFX2.DrawOrder = 0;
            m_demonFX2.Initialize();
            m_tendrilEmitters.Add(new ParticleEmitter(m_demonFX2, m_particlesPerSecond, m_position3d));
            m_fxPosition.Add(Vector3.Zero);
            m_fxBasePosition.Add(Vector3.Zero);
            m_fxAmplitude.Add(0);

            m_demonFX3 = new DemonFX3(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_demonFX3.DrawOrder = 0;
            m_demonFX3.Initialize();
            m_tendrilEmitters.Add(new ParticleEmitter(m_demonFX3, m_particlesPerSecond, m_position3d));
            m_fxPosition.Add(Vector3.Zero);
            m_fxBasePosition.Add(Vector3.Zero);
            m_fxAmplitude.Add(0);

            foreach (ParticleEmitter pe in m_tendrilEmitters)
            {
                pe.ParentToEmitter = true;
            }

            // The other shit
            m_model = Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordDarkness");
            m_texture = Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_swordDarkness");
            // Content.Load returns a shared cached effect, so it is cloned; the parameters set in
            // DrawBillboard then stay private to this view, and Destroy disposes the clone.
            m_effect = Global.ScreenManager.Game.Content.Load<Effect>("Effects/TextureColorScrolling").Clone();
        }

        /// <summary>
        /// Load sounds
        /// </summary>
        protected override void LoadSounds()
        {
            base.LoadSounds();
        }

        /// <summary>
        /// Late initialization, after level is loaded and game is in transition into gameplay
        /// </summary>
        protected override void LateInit()
        {
            base.LateInit();
        }

        /// <summary>
        /// Destroy cuz xna bullshit...
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            m_demonFX1.Dispose();
            m_demonFX2.Dispose();
            m_demonFX3.Dispose();
            // Only the cloned effect is disposed here; the model and texture were loaded through
            // the content manager.
            m_effect.Dispose();

            m_demonFX1 = null;
            m_demonFX2 = null;
            m_demonFX3 = null;
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Update(GameTime gameTime, bool _blocking)
        {
            // The previous 2D position is saved before both positions are refreshed from the sword
            // view.
            m_lastPosition = m_position;
            m_position3d = Global.SwordViewer.SwordView.Position3d;
            m_position = Global.SwordViewer.SwordView.Position;

            UpdateParticles(gameTime);

            m_textureCoords += m_textureSpeed * Global.SwordViewer.DeltaTime;
            // Example: with m_textureSpeed (0, 1) and a DeltaTime of 0.016, Y passes 1 after 63
            // frames and the scroll restarts from zero.
            if (m_textureCoords.Y >= m_textureMax.Y)
            {
                m_textureCoords = Vector2.Zero;
            }

           

            m_demonFX1.Update(gameTime);
            m_demonFX2.Update(gameTime);
            m_demonFX3.Update(gameTime);
            
            // Called last, so on the first frame the one-time LateInit step in Power.Update runs
            // after this view's own updates.
            base.Update(gameTime);
        }

        public void UpdateParticles(GameTime gameTime)
        {
            // Update tendrils
            if (m_tendrilEmitters.Count > 0)
            {
                Vector3 position = Vector3.Zero;
                
                for (int e = 0; e < m_tendrilEmitters.Count; e++)
                {
                    // Emitters sit at sword positions 0.2, 0.4 and 0.6 for e = 0, 1 and 2; the
                    // base position is copied unchanged into m_fxPosition before it is passed to
                    // the emitter.
                    position = Global.SwordViewer.SwordView.GetPositionAt(0.2f * (e+1));
                    m_fxBasePosition[e] = position;
                    m_fxPosition[e] = m_fxBasePosition[e];
                    m_tendrilEmitters[e].Update(gameTime, m_fxPosition[e]);
                }
            }
        }

        /// <summary>
        /// Draw alpha
        /// </summary>
        /// <param name="gameTime"></param>
        public void DrawAlpha(GameTime gameTime)
        {
            // Each particle system needs the sword viewer's current camera before it draws.
            m_demonFX1.SetCamera(Global.SwordViewer.View, Global.SwordViewer.Projection);
            m_demonFX2.SetCamera(Global.SwordViewer.View, Global.SwordViewer.Projection);
            m_demonFX3.SetCamera(Global.SwordViewer.View, Global.SwordViewer.Projection);

            m_demonFX1.Draw(gameTime);
            m_demonFX2.Draw(gameTime);
            m_demonFX3.Draw(gameTime);

            DrawBillboard(gameTime);
        }

        protected void DrawBillboard(GameTime gameTime)
        {
            // And the other shit
            ModelMesh billboard = m_model.Meshes[0];
            m_rotationMatrix = Global.SwordViewer.SwordView.RotationMatrix;
            
            m_effect.Parameters["view"].SetValue(Global.SwordViewer.View);
            m_effect.Parameters["projection"].SetValue(Global.SwordViewer.Projection);
            // World matrix: the viewer's world, a 0.95 squash on Y, the mesh's bone transform, the
            // sword's rotation and finally a move to the sword's 3D position.
            m_effect.Parameters["world"].SetValue(
                Global.SwordViewer.World * Matrix.CreateScale(new Vector3(1, .95f, 1)) * billboard.ParentBone.Transform * 
                m_rotationMatrix * Matrix.CreateTranslation(m_position3d));
            m_effect.Parameters["modelTexture"].SetValue(m_texture);
            m_effect.Parameters["textureScrolling"].SetValue(m_textureCoords);
            m_effect.Parameters["color"].SetValue(m_color);

            // The mesh part's effect is swapped for this view's scrolling effect before every draw.
            billboard.MeshParts[0].Effect = m_effect;
            billboard.Draw();
        }

        /// <summary>
        /// New level
        /// </summary>
        /// <param name="_level"></param>
        public void NewLevel(int _level)
        {
            m_level = _level;
            m_color = new Vector4(COLORS[m_level]);

            if (this.Level != 0)
            {
                m_particlesPerSecond = 5;
            }
            else
            {
                m_particlesPerSecond = 0;
            }

            for (int e = 0; e < m_tendrilEmitters.Count; e++)
            {
                // Unlike the constructor, level 0 sets the rate back to 0 explicitly, so lowering
                // the level to 0 stops emission on every emitter.
                m_tendrilEmitters[e].SetParticlePerSecond(m_particlesPerSecond);
            }
        }

    }
}
