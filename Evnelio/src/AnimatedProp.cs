/*
 * Animates one mesh of a scene prop built from a PropAnim record. It spins the mesh at a constant
 * rate, pulses its uniform scale back and forth between two values, and scrolls its texture. The
 * constructor splits the placement matrix into a fixed rotation and a position. Mesh must be
 * assigned before Init or Draw. Update advances the time-based state, and Draw turns that state
 * into a world matrix. Draw takes one of two paths: props with UV scrolling use the caller's
 * effect, and the others keep the mesh's own effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XMLGameLibrary;

namespace Evnelio
{
    class AnimatedProp
    {
        public int ID;
        public int Type;

        protected ModelMesh m_mesh;
        protected string m_textureString;
        protected Texture2D m_texture;
        protected Matrix m_transform;
        protected Vector3 m_position3d;
        protected Matrix m_rotationMatrix;

        // Animation attributes
        protected Vector3 m_rotation;
        protected Vector3 m_currentRot;
        protected Vector2 m_uvScroll;
        protected Vector2 m_textureCoords;
        /// <summary>
        /// Only the Y component is used, as the sign that makes the wrap test in Update compare
        /// against 1 or -1.
        /// </summary>
        protected Vector2 m_textureMax = new Vector2(0f, 1f);
        /// <summary>
        /// X is the scale at the start of a pulse and Y the scale at its end.
        /// </summary>
        protected Vector2 m_scales;
        protected float m_startScale;
        protected float m_endScale;
        protected float m_scaleSpeed;
        /// <summary>
        /// Progress from 0 to 1 between m_startScale and m_endScale.
        /// </summary>
        protected float m_scaleLerp;
        protected Vector3 m_scale;

        public AnimatedProp(PropAnim _propAnim)
        {
            m_textureString = _propAnim.Texture;
            m_transform = _propAnim.Transform;
            m_rotation = _propAnim.Rotation;
            m_uvScroll = _propAnim.UVScroll;
            m_scales = _propAnim.Scales;
            m_scaleSpeed = _propAnim.ScaleSpeed;
            m_startScale = m_scales.X;
            m_endScale = m_scales.Y;

            // A texture scrolling down wraps at -1 instead of 1.
            if (m_uvScroll.Y < 0f)
            {
                m_textureMax.Y = -m_textureMax.Y;
            }

            Vector3 scaleVec, posVec;
            Quaternion rotationQuat;
            // The matrix's scale is discarded and only its rotation and translation are kept, so
            // the pulse in Update alone sets the size.
            m_transform.Decompose(out scaleVec, out rotationQuat, out posVec);

            m_rotationMatrix = Matrix.CreateFromQuaternion(rotationQuat);
            m_position3d = posVec;

            // An empty name leaves m_texture null; otherwise the file is looked up under the
            // current level's texture folder.
            if (m_textureString != "")
            {
                m_texture = Global.ScreenManager.Game.Content.Load<Texture2D>
                    (Global.Game.TexturePaths[(int)Global.Game.gameLevel] +
                    m_textureString);
            }
        }

        public void Init()
        {
            // A name with both markers gets Type 1, because this test runs first; a name with
            // neither leaves Type unchanged.
            if (m_mesh.Name.Contains("tra_"))
            {
                this.Type = 1;
                return;
            }

            if (m_mesh.Name.Contains("add_"))
            {
                this.Type = 2;
                return;
            }
        }

        public void Update(GameTime gameTime)
        {
            // Rotation
            m_currentRot += m_rotation * Global.Game.DeltaTime;

            // Scaling
            m_scaleLerp += Global.Game.DeltaTime * m_scaleSpeed;
            m_scaleLerp = MathHelper.Clamp(m_scaleLerp, 0f, 1f);
            m_scale = new Vector3(MathHelper.Lerp(m_startScale,
                m_endScale, m_scaleLerp));

            // When the blend reaches 1, the endpoints swap and the blend restarts, so the scale
            // ping-pongs: with Scales (1, 2) and ScaleSpeed 0.5 it grows from 1 to 2 over 2
            // seconds, then shrinks back over the next 2.
            if (m_scaleLerp == 1f)
            {
                float temp = m_startScale;
                m_scaleLerp = 0f;
                m_startScale = m_endScale;
                m_endScale = temp;
            }

            // UV Scrolling
            m_textureCoords += m_uvScroll * Global.Game.DeltaTime;

            // Multiplying by the sign in m_textureMax lets one test cover both directions: a Y
            // scroll of -0.5 reaches -1 after 2 seconds, -1 × -1 = 1, and both coordinates reset
            // to zero.
            if (m_textureCoords.Y * m_textureMax.Y >= 1f)
            {
                m_textureCoords = Vector2.Zero;
            }
        }

        public void Draw(Effect _effect)
        {
            // Any non-zero scroll uses the caller's effect, which is assigned to the first mesh
            // part only.
            if (m_uvScroll != Vector2.Zero)
            {
                _effect.Parameters["view"].SetValue(Global.Game.View);
                _effect.Parameters["projection"].SetValue(Global.Game.Projection);
                // Scale is applied first, then the placement rotation, then the animated spin (X
                // as yaw, Y as pitch, Z as roll), then the translation.
                _effect.Parameters["world"].SetValue(Global.Game.World * Matrix.CreateScale(m_scale) *
                    m_rotationMatrix * Matrix.CreateFromYawPitchRoll(m_currentRot.X, m_currentRot.Y,
                    m_currentRot.Z) * Matrix.CreateTranslation(m_position3d));
                // Texture
                _effect.Parameters["ambientColor"].SetValue(new Vector4(1f));
                _effect.Parameters["modelTexture"].SetValue(m_texture);
                _effect.Parameters["textureScrolling"].SetValue(m_textureCoords);

                // Color
                _effect.Parameters["color"].SetValue(Vector4.One);

                // Set Effect
                m_mesh.MeshParts[0].Effect = _effect;
            }
            else
            {
                // This path sets WorldViewProj only if the mesh's effect has that parameter;
                // otherwise the mesh draws with whatever values the effect already holds.
                Effect effect = m_mesh.MeshParts[0].Effect;

                // Texture
                if (effect.Parameters["WorldViewProj"] != null)
                {
                    effect.Parameters["WorldViewProj"].SetValue(Global.Game.World * Matrix.CreateScale(m_scale) *
                        m_rotationMatrix * Matrix.CreateFromYawPitchRoll(m_currentRot.X, m_currentRot.Y,
                        m_currentRot.Z) * Matrix.CreateTranslation(m_position3d) * Global.Game.ViewProj);
                    effect.Parameters["DiffuseColor"].SetValue(Vector4.One);
                }
            }

            // Draw Mesh
            m_mesh.Draw();
        }

        #region Accessors and Mutators
        public ModelMesh Mesh
        {
            get { return m_mesh; }
            set { m_mesh = value; }
        }

        public Texture2D Texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }

        public string TextureName
        {
            get { return m_textureString; }
            // Changing the name does not load a new texture.
            set { m_textureString = value; }
        }

        public Matrix Transform
        {
            get { return m_transform; }
            // Setting this only stores the matrix; the rotation and position that Draw uses keep
            // the values the constructor decomposed.
            set { m_transform = value; }
        }
        #endregion
    }
}
