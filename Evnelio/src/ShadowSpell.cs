/*
 * Drives a sword power that draws a scrolling rune mesh on the player's sword and fires shadow
 * swords from a pool of two. Update copies the sword's position each frame, advances the texture
 * scroll and updates both swords. DrawAdditive draws the runes and then the swords with culling
 * off. Launch reuses the swords in turn. SetLevel, which the constructor runs, rebuilds them with
 * damage and rune brightness taken from the level tables.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    internal class ShadowSpell : Power
    {
        protected Model m_model;
        protected Texture2D m_texture;
        protected Effect m_effect;
        protected Vector4 m_color;
        /// <summary>
        /// Both tables are indexed by level, so levels 0 to 5 are valid; level 0 gives no damage
        /// and a fully dark color.
        /// </summary>
        protected int[] SWORD_DAMAGE = new int[]{ 0 , 5 , 6 , 7 , 8 , 9 };
        protected float[] COLORS = new float[]{ 0 , 0.5f , 0.6f , 0.7f , 0.8f , 1f };

        protected Vector2 m_position;
        protected Vector2 m_lastPosition;
        protected Vector3 m_position3d;
        protected Matrix m_rotationMatrix;

        protected Vector2 m_textureCoords = Vector2.Zero;
        protected Vector2 m_textureSpeed = new Vector2(0f , 0.75f);
        protected Vector2 m_textureMax = new Vector2(0 , 1);

        protected int m_shadowIndex;
        protected int m_notWanted;
        protected ShadowSword[] m_shadowSwords = new ShadowSword[2];

        protected SoundEffect m_sfxShadow;

        public ShadowSpell(int _level , float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;

            m_model = Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordRunes");
            m_texture = Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_Swordrune");
            // Cloned so this instance's parameter values stay off the effect cached by the content
            // manager; Destroy disposes this copy.
            m_effect = Global.ScreenManager.Game.Content.Load<Effect>("Effects/TextureColorScrolling").Clone();
            SetLevel(m_level, m_refineMultiplier);
        }

        protected override void LoadSounds()
        {
            base.LoadSounds();

            m_sfxShadow = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_shadow");
        }

        public override void Destroy()
        {
            m_effect.Dispose();
        }

        public override void Update(GameTime gameTime)
        {
            // Saved before the sword's new position is read, so m_lastPosition holds last frame's
            // value.
            m_lastPosition = m_position;
            m_position3d = Global.Game.Player.Sword.Position3d;
            m_position = Global.Game.Player.Sword.Position;

            m_textureCoords += m_textureSpeed * Global.Game.DeltaTime;
            // The scroll wraps to zero once Y reaches 1; at 0.75 per unit of DeltaTime, one cycle
            // lasts about 1.33 units.
            if(m_textureCoords.Y >= m_textureMax.Y)
            {
                m_textureCoords = Vector2.Zero;
            }

            // The swords exist only after SetLevel, which the constructor calls before any update
            // can run.
            for(int i = 0; i < m_shadowSwords.Length;++i)
            {
                m_shadowSwords[i].Update(gameTime);
            }

            base.Update(gameTime);
        }

        public void DrawAdditive(GameTime gameTime)
        {
            // Set the state to CullNone so the missing faces of the model are drawn correctly
            RasterizerState originalRasterizerState = Global.Game.ScreenManager.GraphicsDevice.RasterizerState;
            // The previous state is kept so it can be put back once both the runes and the swords
            // are drawn.
            Global.Game.ScreenManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            DrawRunes(gameTime);

            for (int i = 0; i < m_shadowSwords.Length; ++i)
            {
                m_shadowSwords[i].DrawAdditive(gameTime);
            }

			Global.Game.ScreenManager.GraphicsDevice.RasterizerState = originalRasterizerState;
        }

        protected void DrawRunes(GameTime gameTime)
        {
            // View the mesh
            ModelMesh mesh = m_model.Meshes[0];
            
            m_rotationMatrix = Matrix.CreateFromQuaternion(Global.Game.Player.Sword.ProcessedRotation);

            // Setting Effects
            m_effect.Parameters["view"].SetValue(Global.Game.View);
            m_effect.Parameters["projection"].SetValue(Global.Game.Projection);
            // Places the runes with the sword: the mesh's bone transform, then the sword's
            // processed rotation, then a move to the sword's 3D position.
            m_effect.Parameters["world"].SetValue(Global.Game.World * Matrix.CreateScale(Vector3.One) * mesh.ParentBone.Transform * m_rotationMatrix * Matrix.CreateTranslation(m_position3d));
            m_effect.Parameters["modelTexture"].SetValue(m_texture);
            m_effect.Parameters["textureScrolling"].SetValue(m_textureCoords);
            m_effect.Parameters["color"].SetValue(m_color);
            mesh.MeshParts[0].Effect = m_effect;

            mesh.Draw();
        }

        public void Launch(Vector3 _position, int _facing)
        {
            // At level 0 nothing happens: no sword starts and no sound plays.
            if(m_level != 0)
            {
                // Starts the next sword one unit along X against the facing; with two swords, a
                // third launch restarts the first.
                m_shadowSwords[m_shadowIndex].Start(new Vector3(_position.X - _facing , _position.Y , _position.Z), _facing, ref m_notWanted);
                m_shadowIndex++;
                if (m_shadowIndex >= m_shadowSwords.Length)
                    m_shadowIndex = 0;

                // A random value between -0.2 and 0.2 is passed with each cast's sound, so
                // repeated casts differ.
                Global.Game.Play2DSound(m_sfxShadow, Global.Game.RandomFloat(-0.2f , 0.2f), m_position);
            }
        }

        public override void SetLevel(int _level, float _refine)
        {
            base.SetLevel(_level, _refine);

            m_color = new Vector4(COLORS[m_level]);
            // Damage scales with refinement and rounds ties to even: level 3 with refine 1.5 gives
            // 7*1.5 = 10.5, which rounds to 10.
            int damage = (int)Math.Round(SWORD_DAMAGE[m_level] * m_refineMultiplier);

            for ( int i = 0; i < m_shadowSwords.Length; ++i )
            {
                // Both swords are replaced with new ones carrying the new damage on every call;
                // m_shadowIndex keeps its value.
                m_shadowSwords[i] = new ShadowSword();
                m_shadowSwords[i].Damage = damage;
            }
        }
    }
}
