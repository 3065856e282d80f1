/*
 * Builds a textured ribbon behind a moving point. Each Update appends a pair of vertices, Width
 * apart along Up, once Position has moved more than MinDist since the last emission, and drags the
 * newest pair to follow Position. Every pair ages by Global.Game.DeltaTime, and its color blends
 * from the start color toward the end color over LifeTime. Draw sends the used part of a fixed
 * 256-slot buffer to the device as one triangle strip through the supplied BasicEffect. Reset
 * empties the trail for reuse.
 */
namespace Evnelio {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Efficient trail renderer that renders quad strips
    /// </summary>
    class TrailRenderer
    {
        /// <summary>
        /// When false, Update stops emitting and dragging vertices, but existing pairs keep aging
        /// and fading.
        /// </summary>
        public bool enabled = true;

        protected BasicEffect m_effect;
        protected Texture2D m_texture;

        /// <summary>
        /// Three parallel 256-slot buffers share an index: vertex data, the index list passed to
        /// the draw call, and per-vertex age.
        /// </summary>
        protected VertexPositionColorTexture[] m_vertices;
        protected int[] m_vertexIndexes;
        protected float[] m_vertexTimers;
        /// <summary>
        /// Count of vertices in use and the next slot AddVertex writes; Update adds vertices two at
        /// a time.
        /// </summary>
        protected int m_currentVertexID;
        protected Vector3 m_position;
        /// <summary>
        /// Point where the last pair was emitted; Update measures the distance from it to Position.
        /// </summary>
        protected Vector3 m_lastPos;
        protected Vector3 m_up;
        protected float m_width;
        protected float m_minDist;
        protected float m_lifeTime;
        protected bool m_hasStarted;

        protected Color m_startColor;
        protected Color m_endColor;

        public TrailRenderer(BasicEffect _effect)
        {
            m_vertices = new VertexPositionColorTexture[256];
            m_vertexIndexes = new int[256];
            m_vertexTimers = new float[256];
            m_position = Vector3.Zero;
            m_up = Vector3.Up;
            m_width = 1.0f;
            m_effect = _effect;
            m_startColor = new Color(255, 255, 255);
            m_endColor = new Color(0, 0, 0);
            m_minDist = 0.1f;
            m_lifeTime = 1.5f;
        }

        public void LoadTexture(Texture2D _texture)
        {
            m_texture = _texture;
        }

        public void Update()
        {
            VertexPositionColorTexture vertex;

            if (enabled)
            {
                float distance = Vector3.Distance(m_position, m_lastPos);

                // With at least two pairs, the newest pair (slots count-2 and count-1) is moved to
                // the current position every frame, so the ribbon reaches the object between
                // emissions. Its U coordinate is kept and its timer reset, so the head never
                // fades; the fade loop below restores its color in the same call.
                if (m_currentVertexID > 3)
                {
                    for (int i = m_currentVertexID - 2; i < m_currentVertexID; i++)
                    {
                        vertex = new VertexPositionColorTexture();
                        if (i == m_currentVertexID - 2)
                        {
                            vertex.Position = m_position - (m_up * m_width * 0.5f);
                        }
                        else
                        {
                            vertex.Position = m_position + (m_up * m_width * 0.5f);
                        }
                        vertex.TextureCoordinate = m_vertices[i].TextureCoordinate;
                        m_vertices[i] = vertex;
                        m_vertexTimers[i] = 0;
                    }
                }
                // Because m_lastPos changes only on emission, small moves accumulate across frames
                // until they pass m_minDist.
                if (distance > m_minDist)
                {
                    float lenght;

                    if (m_currentVertexID < 2)
                    {
                        lenght = 0;
                    }
                    else
                    {
                        // U grows by a fifth of the distance moved, so with wrap sampling the
                        // texture repeats every 5 units of travel; for example, a previous U of
                        // 1.0 and a move of 0.5 gives 1.1.
                        lenght = m_vertices[m_currentVertexID - 1].TextureCoordinate.X + (distance * 0.2f);
                    }

                    for (int i = 0; i < 2; i++)
                    {
                        vertex = new VertexPositionColorTexture();
                        if (i == 0)
                        {
                            vertex.Position = m_position - (m_up * m_width * 0.5f);
                            vertex.TextureCoordinate = new Vector2(lenght, 0);
                        }
                        else
                        {
                            vertex.Position = m_position + (m_up * m_width * 0.5f);
                            vertex.TextureCoordinate = new Vector2(lenght, 1);
                        }
                        vertex.Color = m_startColor;
                        AddVertex(vertex);
                    }
                    if (m_hasStarted == false)
                    {
                        m_hasStarted = true;
                    }
                    m_lastPos = m_position;
                }
            }
            float t;
            // Each pair is handled through its odd (top) slot: only that slot's timer advances,
            // and the resulting color is written to both vertices. For example, with LifeTime 1.5
            // a pair aged 0.75 gets t = 0.5, halfway between the start and end colors.
            for (int i = 1; i < m_currentVertexID; i += 2)
            {
                if (m_currentVertexID > 0)
                    m_vertexTimers[i] += Global.Game.DeltaTime;
                t = m_vertexTimers[i] / m_lifeTime;
                vertex = new VertexPositionColorTexture();
                vertex.Color = Color.Lerp(m_startColor, m_endColor, t);
                for (int j = 0; j < 2; j++)
                {
                    vertex.Position = m_vertices[i - j].Position;
                    vertex.TextureCoordinate = m_vertices[i - j].TextureCoordinate;
                    m_vertices[i - j] = vertex;
                }
            }
        }

        public void Draw(GameTime gameTime)
        {
            // The rasterizer state is saved here and restored at the end; culling is turned off so
            // the ribbon shows from either side.
            var rasterizerState = Global.Game.ScreenManager.GraphicsDevice.RasterizerState;
            Global.Game.ScreenManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            // Wrap sampling makes U values above 1 repeat the texture along the trail.
            Global.Game.ScreenManager.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            m_effect.View = Global.Game.View;
            m_effect.Projection = Global.Game.Projection;
            m_effect.VertexColorEnabled = true;
            m_effect.TextureEnabled = true;
            m_effect.Texture = m_texture;
            // A strip of n vertices forms n-2 triangles, so 6 vertices (three pairs) draw 4
            // triangles. Slot i of m_vertexIndexes holds i, so the strip follows buffer order.
            if (m_currentVertexID > 2)
            {
                foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    Global.Game.ScreenManager.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleStrip,
                        m_vertices, 0, m_currentVertexID, m_vertexIndexes, 0, m_currentVertexID - 2);
                }
            }

            Global.Game.ScreenManager.GraphicsDevice.RasterizerState = rasterizerState;
        }

        public Texture2D Texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }

        public Vector3 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public Vector3 Up
        {
            get { return m_up; }
            set { m_up = value; }
        }

        public float Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public float LifeTime
        {
            get { return m_lifeTime; }
            set { m_lifeTime = value; }
        }

        public float MinDist
        {
            get { return m_minDist; }
            set { m_minDist = value; }
        }

        public bool IsEmpty()
        {
            return m_currentVertexID == 0;
        }

        /// <summary>
        /// True once a pair has been emitted since construction or the last Reset.
        /// </summary>
        public bool HasStarted()
        {
            return m_hasStarted;
        }

        /// <summary>
        /// Setting m_lastPos to Position means nothing is emitted until the point moves past
        /// m_minDist again.
        /// </summary>
        public void Reset()
        {
            m_hasStarted = false;
            m_lastPos = m_position;
            enabled = true;
            ResetVertices();
        }

        /// <summary>
        /// Writes the vertex at the current count with an index equal to its slot and an age of
        /// zero. Once slot 255 is filled, the count wraps to zero, so later writes and draws start
        /// again from slot 0.
        /// </summary>
        protected void AddVertex(VertexPositionColorTexture _vertex)
        {
            m_vertices[m_currentVertexID] = _vertex;
            m_vertexIndexes[m_currentVertexID] = m_currentVertexID;
            m_vertexTimers[m_currentVertexID] = 0;
            m_currentVertexID++;
            if (m_currentVertexID >= m_vertices.Length)
            {
                m_currentVertexID = 0;
            }
        }

        /// <summary>
        /// Shifts the vertices and timers after _id down one slot and shrinks the count. Negative
        /// ids are ignored, and the count never drops below zero. Indexes need no shift because
        /// each one equals its slot.
        /// </summary>
        protected void RemoveVertexAt(int _id)
        {
            if (_id >= 0)
            {
                if (_id < m_vertices.Length - 1)
                {
                    for (int i = _id; i < m_currentVertexID; i++)
                    {
                        m_vertices[i] = m_vertices[i + 1];
                        m_vertexTimers[i] = m_vertexTimers[i + 1];
                    }
                }
                if (m_currentVertexID != 0)
                {
                    m_currentVertexID--;
                }
            }

        }

        /// <summary>
        /// Clears every slot's color to transparent black, not only the slots in use.
        /// </summary>
        protected void ResetVertices()
        {
            m_currentVertexID = 0;
            for (int i = 0; i < m_vertices.Length; i++)
            {
                m_vertices[i].Color = new Color(0, 0, 0, 0);
            }
        }
    }
}
