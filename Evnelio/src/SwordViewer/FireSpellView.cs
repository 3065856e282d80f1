/*
 * Draws a pulsing fire sheath on the viewed sword. For levels above zero, Update fades one grey
 * level from 0 to 1 and holds it for the level's FIRE_TIME. It then fades back to 0, holds dark
 * for FIRE_DOWNTIME and repeats; level zero forces black. Update also scrolls texture coordinates.
 * DrawBillboard passes these and the colour to a cloned scrolling-texture effect on the mesh's
 * first part, placed by the sword view's rotation and its position at .1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.SwordViewer
{
    class FireSpellView : Power
    {
        protected Vector2 m_position = Vector2.Zero;
        protected Vector2 m_startPos = Vector2.Zero;
        protected Vector2 m_moveVector = new Vector2(1, 0);
        protected int m_direction = 1;
        protected float m_speed = 25f;
        protected Vector2 m_lastPosition;

        protected Vector3 m_position3d;

        protected Matrix m_rotationMatrix;

        protected Vector2 m_textureCoords = Vector2.Zero;
        protected Vector2 m_textureSpeed = new Vector2(0, 1);
        protected Vector2 m_textureMax = new Vector2(0, 1);

        protected const float FIRE_DOWNTIME = 1.5f;
        protected const float FIRE_SPEED = 1f;

        /// <summary>
        /// These tables are indexed by m_level, with entry 0 standing for level zero. Update reads
        /// FIRE_TIME for the hold length at full brightness.
        /// </summary>
        protected int[] FIRE_DAMAGE = new int[] { 0, 5, 7, 9, 11, 13 };
        protected int[] FIRE_RANGE = new int[] { 0, 8, 12, 16, 20, 24 };
        protected float[] FIRE_TIME = new float[] { 0f, .2f, .8f, 1.6f, 2.2f, 3f };

        protected int m_height;

        protected Model m_model;

        protected Texture2D m_texture;

        protected Effect m_effect;
        protected Vector4 m_color;

        protected bool m_up = true;

        protected float m_fireTimer;
        protected float m_fireLerp;
        protected float m_fireTargetColor;
        protected float m_fireStartColor;

        public FireSpellView(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;

            m_model = Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordFire");
            m_texture = Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_SwordFire");
            // The clone gives this instance its own parameters, so its colour and scrolling do not
            // change other users of the loaded effect. Destroy disposes this clone.
            m_effect = Global.ScreenManager.Game.Content.Load<Effect>("Effects/TextureColorScrolling").Clone();

            // The first fade runs upward, from dark to full brightness.
            m_fireStartColor = 0f;
            m_fireTargetColor = 1f;
        }

        protected override void LateInit()
        {
            base.LateInit();
        }

        public override void Destroy()
        {
            base.Destroy();

            m_effect.Dispose();
        }
        

        public override void Update(GameTime gameTime)
        {
            m_lastPosition = m_position;
            m_position3d.X = m_position.X;
            m_position3d.Y = m_position.Y;

            // Y advances by 1 per second and resets to zero on reaching 1, so the scroll repeats
            // every second.
            m_textureCoords += m_textureSpeed * Global.SwordViewer.DeltaTime;
            if (m_textureCoords.Y >= m_textureMax.Y)
                m_textureCoords = Vector2.Zero;

            if (m_level != 0)
            {
                // With FIRE_SPEED at 1, each fade takes one second of DeltaTime.
                m_fireLerp += Global.SwordViewer.DeltaTime * FIRE_SPEED;
                m_fireLerp = MathHelper.Clamp(m_fireLerp, 0f, 1f);

                
                m_color.X = MathHelper.Lerp(m_fireStartColor, m_fireTargetColor, m_fireLerp);
                m_color.Y = m_color.X;
                m_color.Z = m_color.X;
                m_color.W = m_color.X;

                // Exact equality is reached because Clamp returns exactly 1 once the sum passes 1.
                // Hold timing starts only after the fade completes.
                if (m_fireLerp == 1f)
                {
                    m_fireTimer += Global.SwordViewer.DeltaTime;

                    if (m_up)
                    {
                        // Example: level 3 holds full brightness for 1.6 s. The full cycle is then
                        // 1 + 1.6 + 1 + 1.5 = 5.1 s.
                        if (m_fireTimer >= FIRE_TIME[m_level])
                        {
                            m_fireTimer = 0f;
                            m_up = false;

                            m_fireLerp = 0f;
                            m_fireStartColor = 1f;
                            m_fireTargetColor = 0f;
                        }
                    }
                    else
                    {
                        if (m_fireTimer >= FIRE_DOWNTIME)
                        {
                            m_fireTimer = 0f;
                            m_up = true;

                            m_fireLerp = 0f;
                            m_fireStartColor = 0f;
                            m_fireTargetColor = 1f;
                        }
                    }
                }
            }
            else
            {
                // Level zero shows black every frame and leaves the timer, lerp and direction
                // untouched.
                m_color = Color.Black.ToVector4();
            }
        }

        public virtual void DrawAdditive(GameTime gameTime)
        {
            DrawBillboard(gameTime);
        }

        protected void DrawBillboard(GameTime gameTime)
        {
            ModelMesh mesh = m_model.Meshes[0];

            m_rotationMatrix = Global.SwordViewer.SwordView.RotationMatrix;

            m_effect.Parameters["view"].SetValue(Global.SwordViewer.View);
            m_effect.Parameters["projection"].SetValue(Global.SwordViewer.Projection);
            // The 1.2 scale widens X and Z before the bone transform. The sword's rotation orients
            // the mesh, and the translation moves it last to the sword view's position at .1.
            m_effect.Parameters["world"].SetValue(
                Global.SwordViewer.World
                * Matrix.CreateScale(new Vector3(1.2f, 1f, 1.2f))
                * mesh.ParentBone.Transform                                   
                * m_rotationMatrix                             
                * Matrix.CreateTranslation(Global.SwordViewer.SwordView.GetPositionAt(.1f))                  
                );

            m_effect.Parameters["modelTexture"].SetValue(m_texture);
            m_effect.Parameters["textureScrolling"].SetValue(m_textureCoords);
            m_effect.Parameters["color"].SetValue(m_color);
            // The effect is assigned to the part on each draw because mesh.Draw renders with the
            // parts' effects.
            mesh.MeshParts[0].Effect = m_effect;

            mesh.Draw();
        }

        public void NewLevel(int _level)
        {
            m_level = _level;

            // Zeroing only shows until the next Update, which recomputes the colour for any
            // nonzero level. The fade phase keeps running from where it was.
            m_color = Vector4.Zero;
        }
    }
}
