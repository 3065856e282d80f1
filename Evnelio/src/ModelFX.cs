/*
 * Animates a textured model through up to four keyframe tracks: emissive colour, diffuse colour,
 * scale and movement speed. Each track is an array walked segment by segment with its own index,
 * lerp fraction and duration. Start rewinds the tracks that exist and shows the effect. Each
 * Update advances the tracks by the frame time, moves and spins the model, and hides it once every
 * present track has finished its last segment. Draw renders each mesh with the current values
 * through BasicEffect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class ModelFX
    {
        #region Protected Variables
        protected bool m_lateInit = false;

        protected Model m_model;
        protected Texture2D m_texture;

        protected bool m_visible;
        protected Vector3 m_position;
        protected Vector3 m_rotation;
        protected Matrix m_rotationMatrix;
        protected Vector3 m_effectAmbient = Vector3.One;
        /// <summary>
        /// Track indices point at a segment's end keyframe, so they start at 1 and each array needs
        /// at least two values.
        /// </summary>
        protected int m_ambientIndex = 1;
        /// <summary>
        /// Number of non-null tracks, counted in LateInit. When the lerp fractions add up to this
        /// count, every counted track sits at 1.
        /// </summary>
        protected int m_endLerpCount = 0;
        protected float m_deltaTime = 0;
        protected Vector3[] m_ambients;
        protected float m_ambientLerp;
        protected float m_ambientTime;

        protected Vector3 m_effectDiffuse = Vector3.Zero;
        protected Vector3[] m_diffuses;
        protected int m_diffuseIndex = 1;
        protected float m_diffuseLerp;
        protected float m_diffuseTime;

        protected float m_effectScale = 1;
        protected float[] m_scales;
        protected int m_scaleIndex = 1;
        protected float m_scaleLerp;
        protected float m_scaleTime;

        protected Vector3 m_movementVector = Vector3.Zero;
        protected float m_movementSpeed = 1;
        protected float[] m_speeds;
        protected int m_speedIndex = 1;
        protected float m_speedLerp;
        protected float m_speedTime;

        protected Vector3 m_rotationSpeed = Vector3.Zero;
        #endregion

        #region Public Accessors
        public Vector3 Position { get { return m_position; } set { m_position = value; } }
        public Vector3 Rotation { get { return m_rotation; } set { m_rotation = value; } }
        public Vector3 MovementVector { get { return m_movementVector; } set { m_movementVector = value; } }

        public bool Visible { get { return m_visible; } set { m_visible = value; } }
        #endregion

        #region Constructor
        public ModelFX()
        {

        }
        #endregion

        #region Methods
        public void LoadModel(Model _model)
        {
            m_model = _model;
        }
        public void LoadTexture(Texture2D _texture)
        {
            m_texture = _texture;
        }

        /// <summary>
        /// Counts the tracks that exist. It runs once, from the first Update, so tracks assigned
        /// later are not counted.
        /// </summary>
        public virtual void LateInit()
        {
            m_lateInit = true;

            m_endLerpCount = m_ambients != null ? m_endLerpCount + 1 : m_endLerpCount;
            m_endLerpCount = m_diffuses != null ? m_endLerpCount + 1 : m_endLerpCount;
            m_endLerpCount = m_scales != null ? m_endLerpCount + 1 : m_endLerpCount;
            m_endLerpCount = m_speeds != null ? m_endLerpCount + 1 : m_endLerpCount;
        }

        public virtual void Destroy()
        {
        }

        public virtual void Update()
        {
            // Frame time comes from whichever host exists; with neither, the previous value is
            // kept.
            if (Global.Game != null)
                m_deltaTime = Global.Game.DeltaTime;
            else if(Global.SwordViewer != null)
                m_deltaTime = Global.SwordViewer.DeltaTime;

            if (!m_lateInit)
                LateInit();

            if(m_ambients != null)
                LerpVector3Value(ref m_effectAmbient, m_ambients, ref m_ambientIndex, ref m_ambientLerp, m_ambientTime);
            if(m_diffuses != null)
                LerpVector3Value(ref m_effectDiffuse, m_diffuses, ref m_diffuseIndex, ref m_diffuseLerp, m_diffuseTime);
            if(m_scales != null)
                LerpFloatValue(ref m_effectScale, m_scales, ref m_scaleIndex, ref m_scaleLerp, m_scaleTime);
            if(m_speeds != null)
                LerpFloatValue(ref m_movementSpeed, m_speeds, ref m_speedIndex, ref m_speedLerp, m_speedTime);

            // Movement stops once the emissive colour reaches zero, for example at the end of a
            // fade-out.
            if(m_effectAmbient != Vector3.Zero)
                m_position += m_movementVector * m_deltaTime * m_movementSpeed;

            // Absent tracks keep lerp 0 in the shown code and are not counted, so they do not
            // block this check. Stop only hides the model, and Update keeps running.
            if (m_ambientLerp + m_diffuseLerp + m_scaleLerp + m_speedLerp >= m_endLerpCount)
                Stop();

            m_rotation += m_rotationSpeed * m_deltaTime;
        }

        public virtual void LerpVector3Value(ref Vector3 _value, Vector3[] _rollValues, ref int _index, ref float _lerp, float _time)
        {
            // Each segment lasts _time divided by the number of values, not segments. For example,
            // 3 values over 1.0 second give segments of 1/3 second, so the track ends after 2/3
            // second.
            _lerp += m_deltaTime / (_time / _rollValues.Length);
            _lerp = MathHelper.Clamp(_lerp, 0, 1);

            _value = Vector3.Lerp(_rollValues[_index - 1], _rollValues[_index], _lerp);

            // On the last segment the fraction stays at 1, holding the final value and marking the
            // track done.
            if (_lerp == 1 && _index < _rollValues.Length - 1)
            {
                _lerp = 0;
                _index++;
            }
        }

        public virtual void LerpFloatValue(ref float _value, float[] _rollValues, ref int _index, ref float _lerp, float _time)
        {
            _lerp += m_deltaTime / (_time / _rollValues.Length);
            _lerp = MathHelper.Clamp(_lerp, 0, 1);

            _value = MathHelper.Lerp(_rollValues[_index - 1], _rollValues[_index], _lerp);

            if (_lerp == 1 && _index < _rollValues.Length - 1)
            {
                _lerp = 0;
                _index++;
            }
        }

        public virtual void Draw()
        {
            if (m_visible)
            {
                // Backface culling is off for this draw, so both sides of each face render; the
                // earlier state is restored afterwards.
                RasterizerState originalState = Global.Game.ScreenManager.GraphicsDevice.RasterizerState;
                Global.Game.ScreenManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

                foreach (ModelMesh mesh in m_model.Meshes)
                {
                    // Every mesh effect must be a BasicEffect, otherwise the foreach cast throws.
                    foreach (BasicEffect e in mesh.Effects)
                    {
                        e.LightingEnabled = true;

                        m_rotationMatrix = Matrix.CreateFromYawPitchRoll(m_rotation.X,m_rotation.Y,m_rotation.Z);
                        // Scale first, then rotation with yaw from X, pitch from Y and roll from
                        // Z, then translation.
                        e.World = Matrix.CreateScale(m_effectScale) * m_rotationMatrix * Matrix.CreateTranslation(m_position);
                        e.View = Global.Game.View;
                        e.Projection = Global.Game.Projection;
                        e.Texture = m_texture;
                        e.DiffuseColor = m_effectDiffuse;
                        // The ambient track drives the emissive colour, so the glow does not
                        // depend on the lights.
                        e.EmissiveColor = m_effectAmbient;
                    }

                    mesh.Draw();
                }

                Global.Game.ScreenManager.GraphicsDevice.RasterizerState = originalState;
            }
        }
        #endregion

        #region Internal Methods
        public void Start()
        {
            // Rewinds only the tracks that exist, to their first segment; the current values are
            // recomputed on the next Update.
            if (m_ambients != null)
            {
                m_ambientIndex = 1;
                m_ambientLerp = 0;
            }
            if (m_diffuses != null)
            {
                m_diffuseIndex = 1;
                m_diffuseLerp = 0;
            }
            if (m_scales != null)
            {
                m_scaleIndex = 1;
                m_scaleLerp = 0;
            }
            if (m_speeds != null)
            {
                m_speedIndex = 1;
                m_speedLerp = 0;
            }

            m_visible = true;
        }

        public void Stop()
        {
            m_visible = false;
        }
        #endregion
    }
}
