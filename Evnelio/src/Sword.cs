/*
 * Draws a 3D sword model with its own effect instance and adds a pulsing ambient flash, a pool of
 * motion trails and two hit effects. Update copies the 2D position into the 3D position, advances
 * the flash and moves each active trail to the middle of the blade. Draw builds the rotation
 * matrix from the quaternion and renders the first mesh part. Update and GetPositionAt read that
 * matrix, so between frames they use the orientation from the most recent Draw. Avatar mode
 * switches which matrix axis counts as the blade direction, both for drawing and for trails.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    /// <summary>
    /// Sword Q.Q
    /// </summary>
    class Sword : DrawableGameComponent
    {
        // Constants
        protected const float FLASH_TIME = 0.5f;

        // Attributes
        protected Model m_model;
        protected Texture2D m_texture;
        protected Effect m_effect;
        protected BasicEffect m_trailEffect;
        protected Vector2 m_position;
        protected Vector3 m_position3d = Vector3.Zero;
        protected Quaternion m_rotation;
        protected Quaternion m_processedRotation;
        /// <summary>
        /// Set in Draw from m_rotation, or directly through RotationMatrix. Trail placement and hit
        /// effects read it as the blade orientation.
        /// </summary>
        protected Matrix m_rotationMatrix;
        protected Vector3 m_defaultAmbient = Vector3.One;
        protected Vector3 m_flashAmbient = new Vector3(10f,1.3f,0f);
        protected Vector3 m_effectDiffuse = Vector3.One;
        protected Vector3 m_effectAmbient = Vector3.One;
        protected float m_flashLerpValue;
        /// <summary>
        /// The flash direction: 1 raises the lerp value, -1 lowers it, and 0 freezes it at its
        /// current value.
        /// </summary>
        protected int m_flashing;
        protected QuickFX m_quickFx;
        protected HeavyFX m_heavyFx;
        protected TrailRenderer[] m_trailRenderers = new TrailRenderer[15];
        /// <summary>
        /// Per trail, X is the elapsed time and Y is the duration; a trail follows the sword while
        /// X &lt; Y.
        /// </summary>
        protected Vector2[] m_trailRendererTimers = new Vector2[15];
        /// <summary>
        /// Starts at -1 so that the first AddTrail uses slot 0.
        /// </summary>
        protected int m_currentTrailRenderer = -1;
        /// <summary>
        /// Also sets the blade length used by GetPositionAt, which is this width plus 0.5.
        /// </summary>
        protected float m_trailWidth = 2.4f;
        protected float m_tempRot;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Sword()
            : base(Global.ScreenManager.Game)
        {
            // The effect is cloned, so parameters set by this sword do not change other users of
            // the loaded asset. Destroy disposes this clone.
            m_effect = Global.ScreenManager.Game.Content.Load<Effect>("Effects/TextureColor2").Clone();
            m_effectAmbient = m_defaultAmbient;
            // All fifteen trail renderers share this one BasicEffect, which Destroy disposes.
            m_trailEffect = new BasicEffect(Global.ScreenManager.GraphicsDevice);
            for (int i = 0; i < m_trailRenderers.Length; i++)
            {
                m_trailRenderers[i] = new TrailRenderer(m_trailEffect);
                m_trailRenderers[i].LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_SwordTrail"));
                m_trailRendererTimers[i] = Vector2.Zero;
                // The 0.1 lifetime lasts until SetLifeTimes replaces it for every trail.
                m_trailRenderers[i].LifeTime = 0.1f;
            }
            m_quickFx = new QuickFX();
            m_heavyFx = new HeavyFX();
        }
        /// <summary>
        /// Loads a model.
        /// </summary>
        public void LoadModel(Model _model)
        {
            m_model = _model;
        }
        /// <summary>
        /// Loads a texture.
        /// </summary>
        public void LoadTexture(Texture2D _texture)
        {
            m_texture = _texture;
        }
        /// <summary>
        /// Destroys the object.
        /// </summary>
        public void Destroy()
        {
            m_effect.Dispose();
            m_trailEffect.Dispose();
            m_quickFx.Destroy();
            m_heavyFx.Destroy();
        }

        /// <summary>
        /// Updates the sword.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Change the 3d Position
            m_position3d.X = m_position.X;
            // Only X and Y follow the 2D position; Z keeps whatever Position3d last set.
            m_position3d.Y = m_position.Y;
            // Process the flash
            m_effectAmbient = Vector3.Lerp(m_defaultAmbient, m_flashAmbient, m_flashLerpValue);
            // At 0.5 per second a full sweep from 0 to 1 takes 2 seconds, about 0.0083 per frame
            // at 60 fps. The value can overshoot slightly past 1 or below 0 before the direction
            // flips.
            m_flashLerpValue += Global.Game.DeltaTime * FLASH_TIME * m_flashing;

            // The flash reverses at either end and pulses for as long as it is non-zero.
            if (m_flashing != 0)
            {
                if (m_flashLerpValue >= 1f)
                    m_flashing = -1;
                else if (m_flashLerpValue <= 0f)
                    m_flashing = 1;
            }

            for (int i = 0; i < m_trailRenderers.Length; i++)
            {
                if (m_trailRendererTimers[i].X < m_trailRendererTimers[i].Y)
                {
                    // The trail follows the blade midpoint, using the rotation matrix left by the
                    // last Draw.
                    m_trailRenderers[i].Position = GetPositionAt(0.5f);
                    if (!Global.AvatarMode)
                        m_trailRenderers[i].Up = m_rotationMatrix.Up;
                    else
                        m_trailRenderers[i].Up = -m_rotationMatrix.Forward;
                    m_trailRenderers[i].Width = m_trailWidth;
                    m_trailRendererTimers[i].X += Global.Game.DeltaTime;
                }
                else
                {
                    // An expired or removed trail is disabled but stays in the pool for AddTrail
                    // to reuse.
                    m_trailRenderers[i].enabled = false;
                }
                m_trailRenderers[i].Update();
            }

            UpdateFX(gameTime);
            base.Update(gameTime);
        }
        /// <summary>
        /// Updates the effects.
        /// </summary>
        protected void UpdateFX(GameTime gameTime)
        {
            m_quickFx.Update();
            m_heavyFx.Update();
        }
        /// <summary>
        /// Draws the Sword.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ModelMesh mesh = m_model.Meshes[0];

            // This refreshes the matrix that Update, GetPositionAt and the hit effects read on
            // later calls.
            m_rotationMatrix = Matrix.CreateFromQuaternion(m_rotation);

            m_effect.Parameters["view"].SetValue(Global.Game.View);
            m_effect.Parameters["projection"].SetValue(Global.Game.Projection);
            if (!Global.AvatarMode)
                m_effect.Parameters["world"].SetValue(Matrix.CreateScale(1f) * m_rotationMatrix * Matrix.CreateFromAxisAngle(m_rotationMatrix.Right, -MathHelper.PiOver2) * Matrix.CreateFromAxisAngle(m_rotationMatrix.Up, -MathHelper.Pi * 0.2f) * Matrix.CreateTranslation(m_position3d));
            else
                m_effect.Parameters["world"].SetValue(Matrix.CreateScale(1f) * m_rotationMatrix * Matrix.CreateFromAxisAngle(m_rotationMatrix.Forward, MathHelper.PiOver4) * Matrix.CreateTranslation(m_position3d));
            m_effect.Parameters["ambientColor"].SetValue(new Vector4(m_effectAmbient.X, m_effectAmbient.Y, m_effectAmbient.Z, 1));
            m_effect.Parameters["modelTexture"].SetValue(m_texture);

            // The effect is put on the mesh part on every draw, because Draw(gameTime,
            // world) and other callers set parameters on the same instance.
            mesh.MeshParts[0].Effect = m_effect;

            mesh.Draw();
        }
        /// <summary>
        /// Takes a complete world matrix from the caller and does not rebuild m_rotationMatrix, so
        /// trails keep the orientation of the last parameterless Draw.
        /// </summary>
        public virtual void Draw(GameTime gameTime, Matrix world)
        {
            ModelMesh mesh = m_model.Meshes[0];

            m_effect.Parameters["view"].SetValue(Global.Game.View);
            m_effect.Parameters["projection"].SetValue(Global.Game.Projection);
            m_effect.Parameters["world"].SetValue(world);
            m_effect.Parameters["ambientColor"].SetValue(new Vector4(m_effectAmbient.X, m_effectAmbient.Y, m_effectAmbient.Z, 1));
            m_effect.Parameters["modelTexture"].SetValue(m_texture);

            mesh.MeshParts[0].Effect = m_effect;

            mesh.Draw();
        }
        /// <summary>
        /// Draws the Sword with alpha.
        /// </summary>
        public virtual void DrawAlpha(GameTime gameTime)
        {
        }
        /// <summary>
        /// Draws the Sword with additive blending.
        /// </summary>
        public virtual void DrawAdditive(GameTime gameTime)
        {
            // The hit effects are drawn first, then every trail slot, in the additive pass.
            m_quickFx.Draw();
            m_heavyFx.Draw();
            for (int i = 0; i < m_trailRenderers.Length; i++)
            {
                m_trailRenderers[i].Draw(gameTime);
            }
        }

        /// <summary>
        /// The sword Position.
        /// </summary>
        public Vector2 Position
        {
            set { m_position = value; }
            get { return m_position; }
        }
        public Vector3 Position3d
        {
            set { m_position3d = value; }
            get { return m_position3d;}
        }
        /// <summary>
        /// The sword Rotation.
        /// </summary>
        public Quaternion Rotation
        {
            set { m_rotation = value; }
            get { return m_rotation; }
        }
        public Quaternion ProcessedRotation
        {
            set { m_processedRotation = value; }
            get { return m_processedRotation; }
        }
        public Matrix RotationMatrix
        {
            set { m_rotationMatrix = value; }
            get { return m_rotationMatrix; }
        }
        /// <summary>
        /// Sets/Gets the flash value.
        /// </summary>
        public int Flashing
        {
            set { m_flashing = value; }
            get { return m_flashing; }
        }
        /// <summary>
        /// Gets the position at specific value.
        /// </summary>
        /// <param name="_at">0 = Back part of the sword, 1 = Upper part of the sword.</param>
        /// <returns></returns>
        public Vector3 GetPositionAt(float _at)
        {
            if (!Global.AvatarMode)
                return m_position3d + m_rotationMatrix.Up * (m_trailWidth + 0.5f) * _at;
            else
                return m_position3d + -m_rotationMatrix.Forward * (m_trailWidth + 0.5f) * _at;
        }
        /// <summary>
        /// Adds a new trail.
        /// </summary>
        /// <returns>The trail index.</returns>
        public int AddTrail(float _time)
        {
            // Trails are reused round-robin: after slot 14 comes slot 0. With fifteen trails
            // active, the oldest is restarted.
            m_currentTrailRenderer++;
            if (m_currentTrailRenderer >= m_trailRenderers.Length)
                m_currentTrailRenderer = 0;
            m_trailRenderers[m_currentTrailRenderer].enabled = true;
            m_trailRenderers[m_currentTrailRenderer].Reset();
            m_trailRendererTimers[m_currentTrailRenderer].X = 0f;
            m_trailRendererTimers[m_currentTrailRenderer].Y = _time;
            return m_currentTrailRenderer;
        }
        /// <summary>
        /// Makes a trail super short.
        /// </summary>
        /// <param name="_index">The trail to remove.</param>
        public void RemoveTrail(int _index)
        {
            // A zero duration makes the next Update disable the trail, because X < 0 never holds.
            m_trailRendererTimers[_index].Y = 0f;
        }
        /// <summary>
        /// Launches the Quick FX.
        /// </summary>
        public void LaunchQuickFX(int _direction, int _index)
        {
            // Set the position.
            Vector3 pos = GetPositionAt(0.5f);
            // Make an offset if we hit the enemy.
            pos += (Global.Game.GetEnemy(_index).Polygon.Center3d - pos) * 0.8f;
            m_quickFx.Position = pos;
            // Set the final rotation.
            Vector2 normal = new Vector2(m_rotationMatrix.Up.X, m_rotationMatrix.Up.Y);
            Vector2 direction = new Vector2(0, 1);
            // The angle is 90° minus the direction of the blade's up vector in the XY plane. An up
            // of (1, 0) gives π/2, so the effect's Y rotation is π.
            float angle = (float)(Math.Atan2(direction.Y, direction.X) - Math.Atan2(normal.Y, normal.X));
            m_quickFx.Rotation = new Vector3(MathHelper.PiOver2, angle + MathHelper.PiOver2, 0);
            // Launch FX for the part hitted of the enemy
            Global.Game.GetEnemy(_index).LaunchHurtFX(m_quickFx.Position, m_quickFx.Rotation);
        }
        /// <summary>
        /// Launches the Heavy FX.
        /// </summary>
        public void LaunchHeavyFX(int _direction, int _index)
        {
            // Set the position.
            Vector3 pos = GetPositionAt(0.5f) + new Vector3(0, 0.5f, 0);
            // Make an offset if we hit the enemy.
            pos += (Global.Game.GetEnemy(_index).Polygon.Center3d - pos) * 0.5f;
            m_heavyFx.Position = pos;
            // Set the final rotation.
            Vector2 normal = new Vector2(m_rotationMatrix.Up.X, m_rotationMatrix.Up.Y);
            Vector2 direction = new Vector2(0, 1);
            float angle = (float)(Math.Atan2(direction.Y, direction.X) - Math.Atan2(normal.Y, normal.X));
            // Next(15) returns 0 to 14, so rand lies between 0.10 and 0.24, adding 18° to 43.2° to
            // the angle.
            float rand = (Global.Game.Random.Next(15) + 10) * 0.01f;
            m_heavyFx.Rotation = new Vector3(MathHelper.PiOver2, angle + MathHelper.Pi * rand, 0);
            // Launch FX for the part hitted of the enemy
            Global.Game.GetEnemy(_index).LaunchHurtFX(m_heavyFx.Position, m_heavyFx.Rotation);
        }
        /// <summary>
        /// Sets the trail Life Times.
        /// </summary>
        public void SetLifeTimes(float _lifeTime)
        {
            // Changes the lifetime of every trail, active or not.
            for (int i = 0; i < m_trailRenderers.Length; i++)
            {
                m_trailRenderers[i].LifeTime = _lifeTime;
            }
        }
    }
}
