using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Evnelio.Particles
{
    /// <summary>
    /// Base of the particle effects. Particles sit in a ring buffer of camera-facing quads; each
    /// keeps its start position, velocity, random values and birth time, and the effect
    /// "Effects/ParticleEffect" moves, sizes, turns and fades it by its age. A subclass only fills
    /// in its ParticleSettings. The owner calls Initialize, Update, SetCamera and Draw by hand.
    /// </summary>
    abstract class ParticleSystem : DrawableGameComponent
    {
        #region Fields

        protected ParticleSettings m_settings = new ParticleSettings();
        protected ContentManager m_content;

        protected Effect m_effect;
        protected Texture2D m_texture;

        /// <summary>
        /// Four vertices per slot, alike but for their corner. There is one slot more than
        /// MaxParticles, so a full ring never looks empty.
        /// </summary>
        protected ParticleVertex[] m_particles;
        protected int m_slotCount;
        protected DynamicVertexBuffer m_vertexBuffer;
        protected IndexBuffer m_indexBuffer;

        /// <summary>
        /// Slots from m_firstActive up to m_firstFree hold live particles, oldest first; those from
        /// m_firstNew on are not in the vertex buffer yet.
        /// </summary>
        protected int m_firstActive, m_firstNew, m_firstFree;

        /// <summary>
        /// Seconds of Update time; a particle's age is this minus its Time.
        /// </summary>
        protected float m_currentTime;

        /// <summary>
        /// Scale of the start and end sizes, set by SetSize.
        /// </summary>
        protected float m_size = 1.0f;

        protected Matrix m_view = Matrix.Identity;
        protected Matrix m_projection = Matrix.Identity;

        #endregion
        #region Methods

        protected ParticleSystem(Game game, ContentManager content)
            : base(game)
        {
            m_content = content;
            InitializeSettings(m_settings);
        }

        /// <summary>
        /// Fills in the settings of this effect; runs from the constructor.
        /// </summary>
        protected abstract void InitializeSettings(ParticleSettings settings);

        protected override void LoadContent()
        {
            m_effect = m_content.Load<Effect>("Effects/ParticleEffect");
            m_texture = m_content.Load<Texture2D>(m_settings.TextureName);

            m_slotCount = m_settings.MaxParticles + 1;
            m_particles = new ParticleVertex[m_slotCount * 4];
            for (int i = 0; i < m_slotCount; i++)
            {
                m_particles[i * 4 + 0].Corner = new Short2(-1, -1);
                m_particles[i * 4 + 1].Corner = new Short2(1, -1);
                m_particles[i * 4 + 2].Corner = new Short2(1, 1);
                m_particles[i * 4 + 3].Corner = new Short2(-1, 1);
            }

            m_vertexBuffer = new DynamicVertexBuffer(GraphicsDevice, ParticleVertex.VertexDeclaration, m_slotCount * 4, BufferUsage.WriteOnly);

            // Two triangles per quad: corners 0, 1, 2 and 0, 2, 3.
            ushort[] indices = new ushort[m_slotCount * 6];
            for (int i = 0; i < m_slotCount; i++)
            {
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }
            m_indexBuffer = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            m_indexBuffer.SetData(indices);
        }

        /// <summary>
        /// The effect and texture belong to the ContentManager and stay loaded.
        /// </summary>
        protected override void UnloadContent()
        {
            if (m_vertexBuffer != null)
                m_vertexBuffer.Dispose();
            if (m_indexBuffer != null)
                m_indexBuffer.Dispose();
        }

        /// <summary>
        /// Advances the clock and retires particles older than Duration (the effect ages each
        /// particle up to DurationRandomness faster, so none lives longer).
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            m_currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            float duration = (float)m_settings.Duration.TotalSeconds;
            while (m_firstActive != m_firstFree && m_currentTime - m_particles[m_firstActive * 4].Time >= duration)
            {
                if (m_firstNew == m_firstActive)
                    m_firstNew = (m_firstNew + 1) % m_slotCount;
                m_firstActive = (m_firstActive + 1) % m_slotCount;
            }

            // With nothing alive the clock restarts, so it never grows large enough to lose
            // precision.
            if (m_firstActive == m_firstFree)
                m_currentTime = 0;

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Draw(gameTime, GraphicsDevice);
        }

        /// <summary>
        /// Draws the live particles with the settings' blend state, reading depth without writing
        /// it, then puts back the device's blend and depth states.
        /// </summary>
        public void Draw(GameTime gameTime, GraphicsDevice device)
        {
            if (m_firstNew != m_firstFree)
            {
                UploadNewParticles();
            }

            if (m_firstActive != m_firstFree)
            {
                BlendState blendState = device.BlendState;
                DepthStencilState depthStencilState = device.DepthStencilState;
                device.BlendState = m_settings.BlendState;
                device.DepthStencilState = DepthStencilState.DepthRead;

                m_effect.Parameters["View"].SetValue(m_view);
                m_effect.Parameters["Projection"].SetValue(m_projection);
                m_effect.Parameters["ViewportScale"].SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
                m_effect.Parameters["CurrentTime"].SetValue(m_currentTime);
                m_effect.Parameters["Duration"].SetValue((float)m_settings.Duration.TotalSeconds);
                m_effect.Parameters["DurationRandomness"].SetValue(m_settings.DurationRandomness);
                m_effect.Parameters["Gravity"].SetValue(m_settings.Gravity);
                m_effect.Parameters["EndVelocity"].SetValue(m_settings.EndVelocity);
                m_effect.Parameters["MinColor"].SetValue(m_settings.MinColor.ToVector4());
                m_effect.Parameters["MaxColor"].SetValue(m_settings.MaxColor.ToVector4());
                m_effect.Parameters["RotateSpeed"].SetValue(new Vector2(m_settings.MinRotateSpeed, m_settings.MaxRotateSpeed));
                m_effect.Parameters["StartSize"].SetValue(new Vector2(m_settings.MinStartSize, m_settings.MaxStartSize) * m_size);
                m_effect.Parameters["EndSize"].SetValue(new Vector2(m_settings.MinEndSize, m_settings.MaxEndSize) * m_size);
                m_effect.Parameters["Texture"].SetValue(m_texture);

                device.SetVertexBuffer(m_vertexBuffer);
                device.Indices = m_indexBuffer;

                foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    // A ring that wraps is drawn in two runs: to the end of the buffer, then from
                    // its start.
                    if (m_firstActive < m_firstFree)
                    {
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, m_firstActive * 6, (m_firstFree - m_firstActive) * 2);
                    }
                    else
                    {
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, m_firstActive * 6, (m_slotCount - m_firstActive) * 2);
                        if (m_firstFree > 0)
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_firstFree * 2);
                    }
                }

                device.BlendState = blendState;
                device.DepthStencilState = depthStencilState;
            }
        }

        /// <summary>
        /// Copies the particles added since the last Draw into the vertex buffer.
        /// </summary>
        protected void UploadNewParticles()
        {
            if (m_firstNew < m_firstFree)
            {
                UploadParticles(m_firstNew, m_firstFree - m_firstNew);
            }
            else
            {
                UploadParticles(m_firstNew, m_slotCount - m_firstNew);
                if (m_firstFree > 0)
                    UploadParticles(0, m_firstFree);
            }

            m_firstNew = m_firstFree;
        }

        protected void UploadParticles(int _first, int _count)
        {
            m_vertexBuffer.SetData(_first * 4 * ParticleVertex.SizeInBytes, m_particles, _first * 4, _count * 4, ParticleVertex.SizeInBytes, SetDataOptions.NoOverwrite);
        }

        /// <summary>
        /// Adds one particle at the position. The velocity given is scaled by
        /// EmitterVelocitySensitivity, then a random horizontal speed in a random direction of the
        /// X-Z plane and a random vertical speed are added. A full pool drops the particle.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            int nextFree = (m_firstFree + 1) % m_slotCount;
            if (nextFree == m_firstActive)
                return;

            velocity *= m_settings.EmitterVelocitySensitivity;

            float horizontalVelocity = MathHelper.Lerp(m_settings.MinHorizontalVelocity, m_settings.MaxHorizontalVelocity, (float)Global.Rand.NextDouble());
            double horizontalAngle = Global.Rand.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            velocity.Y += MathHelper.Lerp(m_settings.MinVerticalVelocity, m_settings.MaxVerticalVelocity, (float)Global.Rand.NextDouble());

            // The effect reads the four random bytes for lifetime, size, spin and colour.
            Color random = new Color((byte)Global.Rand.Next(256), (byte)Global.Rand.Next(256), (byte)Global.Rand.Next(256), (byte)Global.Rand.Next(256));

            for (int i = 0; i < 4; i++)
            {
                m_particles[m_firstFree * 4 + i].Position = position;
                m_particles[m_firstFree * 4 + i].Velocity = velocity;
                m_particles[m_firstFree * 4 + i].Random = random;
                m_particles[m_firstFree * 4 + i].Time = m_currentTime;
            }

            m_firstFree = nextFree;
        }

        /// <summary>
        /// View and projection for the next Draw.
        /// </summary>
        public void SetCamera(Matrix view, Matrix projection)
        {
            m_view = view;
            m_projection = projection;
        }

        /// <summary>
        /// Scales the start and end sizes of every particle, 1 being the settings' own sizes.
        /// </summary>
        public void SetSize(float _size)
        {
            m_size = _size;
        }

        /// <summary>
        /// True while any particle is alive.
        /// </summary>
        public bool IsActive()
        {
            return m_firstActive != m_firstFree;
        }

        #endregion
        #region getters/setters

        public ParticleSettings Settings
        {
            get { return m_settings; }
        }

        #endregion
    }
}
