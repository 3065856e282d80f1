/*
 * Draws a scrolling rune texture on a rune model that follows the sword shown by the sword viewer,
 * tinted by a gray level chosen from the spell level. Update copies the sword's position and
 * advances the texture scroll. DrawAdditive then draws with culling off, using a cloned effect
 * that Destroy disposes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.SwordViewer
{
    class ShadowSpellView : Power
    {
        protected Model m_model;
        protected Texture2D m_texture;
        protected Effect m_effect;
        protected Vector4 m_color;
        protected Vector2 m_position;
        protected Vector2 m_lastPosition;
        protected Vector3 m_position3d;
        protected Matrix m_rotationMatrix;
        protected int[] SWORD_DAMAGE = { 0, 5, 6, 7, 8, 9 };
        /// <summary>
        /// The level indexes this array, so it must be 0 to 5. A Vector4 built from one float sets
        /// all four components, alpha included, so level 3 gives (0.7, 0.7, 0.7, 0.7).
        /// </summary>
        protected float[] COLORS = { 0, 0.5f, 0.6f, 0.7f, 0.8f, 1.0f };

        protected Vector2 m_textureCoords = Vector2.Zero;
        protected Vector2 m_textureSpeed = new Vector2(0, 0.75f);
        protected Vector2 m_textureMax = new Vector2(0, 1);


        public ShadowSpellView(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;
            m_color = new Vector4(COLORS[m_level]);
            m_model = Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordRunes");
            m_texture = Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_Swordrune");
            // Cloned so that the parameters set in DrawRunes belong to this view alone.
            m_effect = Global.ScreenManager.Game.Content.Load<Effect>("Effects/TextureColorScrolling").Clone();
        }

        protected override void LoadSounds()
        {
            base.LoadSounds();
        }

        /// <summary>
        /// Only the effect is this view's own; the model and texture belong to the content manager.
        /// </summary>
        public override void Destroy()
        {
            m_effect.Dispose();
        }

        public override void Update(GameTime gameTime)
        {
            m_lastPosition = m_position;
            m_position3d = Global.SwordViewer.SwordView.Position3d;
            m_position = Global.SwordViewer.SwordView.Position;
            // The scroll rises by 0.75 per unit of DeltaTime and snaps back to 0 on reaching 1;
            // with DeltaTime 0.5 it goes 0.375, then 0.75, then back to 0.
            m_textureCoords += m_textureSpeed * Global.SwordViewer.DeltaTime;
            if (m_textureCoords.Y >= m_textureMax.Y)
            {
                m_textureCoords = Vector2.Zero;
            }
            base.Update(gameTime);
        }

        public void DrawAdditive(GameTime gameTime)
        {
            RasterizerState tempRasterizerState = Global.ScreenManager.GraphicsDevice.RasterizerState;
            // Culling is off so both sides of the rune mesh draw, and the previous state is
            // restored afterwards.
            Global.ScreenManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            DrawRunes(gameTime);
            Global.ScreenManager.GraphicsDevice.RasterizerState = tempRasterizerState;
        }

        protected void DrawRunes(GameTime gameTime)
        {
            // Only the first mesh and its first part are drawn.
            ModelMesh mesh = m_model.Meshes[0];
            m_rotationMatrix = Global.SwordViewer.SwordView.RotationMatrix;

            m_effect.Parameters["view"].SetValue(Global.SwordViewer.View);
            m_effect.Parameters["projection"].SetValue(Global.SwordViewer.Projection);
            // The world matrix chains the viewer world, the bone transform, then the sword's
            // rotation and position, so the runes follow the sword.
            m_effect.Parameters["world"].SetValue(Global.SwordViewer.World * Matrix.CreateScale(Vector3.One) * mesh.ParentBone.Transform * m_rotationMatrix * Matrix.CreateTranslation(m_position3d));
            m_effect.Parameters["modelTexture"].SetValue(m_texture);
            m_effect.Parameters["textureScrolling"].SetValue(m_textureCoords);
            m_effect.Parameters["color"].SetValue(m_color);

            // The effect is assigned on every draw because the model is loaded content, not owned
            // by this view.
            mesh.MeshParts[0].Effect = m_effect;
            mesh.Draw();
        }

        /// <summary>
        /// Follows the same level range and color rule as the constructor.
        /// </summary>
        public void NewLevel(int _level)
        {
            m_level = _level;
            m_color = new Vector4(COLORS[m_level]);
        }
    }
}
