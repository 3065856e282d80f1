/*
 * A power that, when launched at a nonzero level, sends a model from the player's centre along X
 * in the facing direction, growing and flashing in colour over half a second. Launch resets the
 * start and end points and all lerp values. Update advances them by Global.Game.DeltaTime while
 * m_lifeTimer is below m_lifeTime, and copies the 3D position into m_position before the base
 * update. DrawAdditive renders the first mesh part through its BasicEffect with those values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Evnelio.Physics;

namespace Evnelio
{
    class SolarSlashSpell : Power
    {
        protected const float HIT_WIDTH = 5.5f;
        protected const float HIT_LHEIGHT = 1f;
        protected const float HIT_HEIGHT = 3f;
        /// <summary>
        /// Indexed by m_level, so levels run 0 to 5. Level 0 has no range and Launch ignores it.
        /// </summary>
        protected float[] ATTACK_RANGE = new float[] { 0f, 1f, 1.5f, 2f, 2.5f, 3f };//The range difference (from right inside to left inside)
        /// <summary>
        /// Indexed by the _quickID passed to Launch, so valid IDs are 0 to 2.
        /// </summary>
        protected float[] ATTACK_ROT_X = new float[] { -1.39f, -0.78f, 0.3f};

        protected Model m_model;
        protected Polygon m_hitPolygon = new Polygon();
        protected Vector2 m_position;
        protected Vector3 m_addVector = new Vector3(1f, 0f, 0f);

        protected Vector3 m_scale;
        protected Vector2 m_lastPosition;
        protected Vector3 m_position3d;
        protected float m_rotation;
        protected float m_rotX;

        protected float m_lifeTime = .5f;
        protected float m_hitTime = .15f;
        /// <summary>
        /// Starting above m_lifeTime keeps Update idle until the first Launch.
        /// </summary>
        protected float m_lifeTimer = 1f;
        protected Vector3 m_startPosition;
        protected Vector3 m_endPosition;

        protected bool m_hasHit = true;
        protected float m_positionLerp = 1f;
        protected float m_positionLerpSpeed = 6f;

        protected Vector3 m_startColor = Vector3.Zero;
        protected Vector3 m_endColor = Vector3.One;
        protected Vector3 m_color;
        protected float m_colorLerp;
        protected float m_colorLerpSpeed = 8f;

        protected Vector3 m_startScale = new Vector3(.75f, 1.5f, 1.5f);
        protected Vector3 m_endScale = new Vector3(1.5f, 1.5f, 1.5f);
        protected float m_scaleLerp = 1f;
        protected float m_scaleLerpSpeed = 6f;

        protected SoundEffect m_sfxSolar;

        //Constructor
        public SolarSlashSpell(int _level)
        {
            m_level = _level;
            m_model = Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_solarSlash");
        }
        protected override void LoadSounds()
        {
            base.LoadSounds();

            m_sfxSolar = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_solarflash");
        }

        public override void Destroy()
        {
        }

        protected override void LateInit()
        {
            base.LateInit();
            Global.Game.Player.AddQuickRange(ATTACK_RANGE[m_level]);
        }

        public override void Update(GameTime gameTime)
        {
            m_lastPosition = m_position;

            float time = Global.Game.DeltaTime;

            if (m_lifeTimer < m_lifeTime)
            {
                m_lifeTimer += time;
                
                m_positionLerp += time * m_positionLerpSpeed;
                m_colorLerp += time * m_colorLerpSpeed;
                m_scaleLerp += time * m_scaleLerpSpeed;

                m_positionLerp = MathHelper.Clamp(m_positionLerp, 0f, 1f);
                m_colorLerp = MathHelper.Clamp(m_colorLerp, 0f, 1f);
                m_scaleLerp = MathHelper.Clamp(m_scaleLerp, 0f, 1f);

                m_position3d = Vector3.Lerp(m_startPosition, m_endPosition, m_positionLerp);
                m_color = Vector3.Lerp(m_startColor, m_endColor, m_colorLerp);
                m_scale = Vector3.Lerp(m_startScale, m_endScale, m_scaleLerp);

                //Ocillate the colors:
                if (m_colorLerp >= 1f)
                {
                    // At speed 8 the colour is full after 0.125 s. The speed then becomes -4.8,
                    // which takes it back to 0 in about 0.21 s, where the clamp holds it, since
                    // the flip only happens at 1.
                    m_colorLerpSpeed = -m_colorLerpSpeed * .6f;
                }
            }
            else if (m_lifeTimer >= m_lifeTime) 
            {
                // After the lifetime the colour is held at m_startColor, which is black.
                m_color = m_startColor;
            }

            m_position.X = m_position3d.X;
            m_position.Y = m_position3d.Y;

            base.Update(gameTime);
        }

        public void DrawAdditive(GameTime gameTime)
        {
            //Draw model:
            RasterizerState rs = Global.Game.ScreenManager.GraphicsDevice.RasterizerState;
            // Culling is turned off so both faces draw, and the previous state is restored after
            // mesh.Draw.
            Global.Game.ScreenManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            ModelMesh mesh = m_model.Meshes[0];
            BasicEffect effect = (BasicEffect)mesh.MeshParts[0].Effect;

            effect.View = Global.Game.View;
            effect.Projection = Global.Game.Projection;
            // XNA multiplies row vectors, so the order is: Global.Game.World first, then the
            // scale, the bone transform, the tilt by m_rotX, the turn by m_rotation about Z, and
            // finally the move to m_position3d.
            effect.World = Global.Game.World * Matrix.CreateScale(m_scale) * mesh.ParentBone.Transform * Matrix.CreateRotationX(m_rotX) * Matrix.CreateRotationY(0) * Matrix.CreateRotationZ(m_rotation) * Matrix.CreateTranslation(m_position3d);

            effect.DiffuseColor = m_color;

            mesh.MeshParts[0].Effect = effect;

            mesh.Draw();
            Global.Game.ScreenManager.GraphicsDevice.RasterizerState = rs;
        }

        public void Launch(int _facing, int _quickID)
        {
            if (m_level != 0)
            {
                m_position3d = Global.Game.Player.Polygon.Center3d + m_addVector * .0f * _facing + new Vector3(0f, .5f, 0f);

                m_hasHit = false;

                // Facing left turns the model half a turn about Z so that it points along -X.
                m_rotation = _facing > 0 ? 0f : MathHelper.Pi;

                Global.Game.Play2DSound(m_sfxSolar, Global.Game.RandomFloat(-.7f, -.3f), Global.Game.Player.Position);

                //Lerping stuffs:
                m_startPosition = m_position3d;
                // At level 2 facing right, the slash ends 1.5 + 2.3 = 3.8 units along +X from its
                // start; facing left, it ends 3.8 units along -X.
                m_endPosition = m_position3d + m_addVector * _facing * (ATTACK_RANGE[m_level] + 2.3f);

                m_color = m_startColor;
                m_rotX = ATTACK_ROT_X[_quickID];
                m_colorLerpSpeed = 8f;

                m_scale = m_startScale;

                m_positionLerp = 0f;
                m_colorLerp = 0f;
                m_scaleLerp = 0f;

                // Resetting the timer restarts the animation. Position and scale reach their ends
                // after 1/6 s of the 0.5 s life.
                m_lifeTimer = 0f;
            }
        }
    }
}
