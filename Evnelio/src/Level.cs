/*
 * Holds one game level. LoadModel matches the prop, animated-prop, door and lever records loaded
 * from XML content to meshes of a shared model by name. It places props in a 226 by 226 grid of
 * 16-unit chunks and builds doors, levers and an optional life container. LoadCollider must follow
 * it, because it turns a collision model into 2D polygons and then appends the door and lever
 * polygons built there. Every sixth Update the player's position becomes a chunk coordinate, and
 * Update and the opaque, alpha and additive draw passes visit only a window of chunks around it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using XMLGameLibrary;

namespace Evnelio
{
    class Level : DrawableGameComponent
    {
        protected const string ALPHA = "tra_";
        protected const string ADDITIVE = "add_";

        /// <summary>
        /// Values of a prop's Type, set from its mesh name prefix ("tra_" 1, "add_" 2).
        /// </summary>
        protected static class DrawType
        {
            public const int OPAQUE = 0, ALPHA = 1, ADDITIVE = 2;
        }

        /// <summary>
        /// Model that every prop, door and lever draws from; each record refers to a mesh by its
        /// index in Meshes.
        /// </summary>
        protected Model                     m_baseModels;
        protected XMLGameLibrary.Prop[]     m_props;
        protected AnimatedProp[]            m_propsAnims;
        protected LeverDoor[]               m_leverDoors;
        protected LifeContainer             m_lifeContainer;

        /// <summary>
        /// Stays true until the end of the first DrawAdditive. While it is set, Update keeps the
        /// chunk window at the full grid and doors and levers are told this is the first frame.
        /// </summary>
        protected bool                      m_firstFrame = true;

        /// <summary>
        /// Counts updates since the chunk window was last recomputed. It starts at FRAME_SKIP so
        /// the first Update recomputes at once, and after that every sixth Update does.
        /// </summary>
        protected int                       m_frameSkip = FRAME_SKIP;
        protected const int                 FRAME_SKIP = 6;

        /// <summary>
        /// Chunk grid indexed [x, y], each cell covering 16 world units per axis. Coordinates are
        /// shifted by m_baseChunk so that negative world positions map to non-negative indices.
        /// </summary>
        protected Chunk[,]  m_chunks = new Chunk[226, 226];
        /// <summary>
        /// Half-open chunk window [m_iX, m_limitX) by [m_iY, m_limitY) that Update and the draw
        /// passes iterate; it is kept within the grid bounds.
        /// </summary>
        protected int m_iX;
        protected int m_limitX;
        protected int m_iY;
        protected int m_limitY;

        // Shaders
        protected Effect                    m_effect;
        protected Model                     m_collider;

        // World-relative variables.
        protected Vector3 m_basePosition = Vector3.Zero;
        /// <summary>
        /// Offset added to the player's chunk coordinate: the magnitudes of the smallest prop X and
        /// the largest prop Y, each divided by 16 and truncated.
        /// </summary>
        protected int[] m_baseChunk = new int[2];
        /// <summary>
        /// The player's chunk as [x, y], refreshed every sixth Update.
        /// </summary>
        protected int[] m_playerChunk = new int[2];

        protected List<Evnelio.Lever> m_levers = new List<Evnelio.Lever>();
        protected List<Evnelio.Door> m_doors = new List<Evnelio.Door>();

        protected Vector4 m_effectDiffuse = new Vector4(1.0f);
        protected Vector4 m_effectAmbient = new Vector4(1.0f);

        // List of polygons belonging to the level.
        private List<Evnelio.Physics.Polygon> m_polygons = new List<Physics.Polygon>();

        protected const float DRAW_DISTANCE = 700.0f; // (in-game unit)

        /// <summary>
        /// Registers with the game held by the global screen manager; nothing else is set up until
        /// Initialize.
        /// </summary>
        public Level()
            : base(Global.Game.ScreenManager.Game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            // Load shader.
            m_effect = Global.ScreenManager.Game.Content.Load<Effect>("Effects/TextureColorScrolling");

            // Initialize chunks.
            for (int i = 0; i < m_chunks.GetLength(0); ++i)
            {
                for (int j = 0; j < m_chunks.GetLength(1); ++j)
                {
                    // Every cell gets a Chunk up front, so once Initialize has run the loops in
                    // Update and the draw passes find a chunk even where no prop was placed.
                    m_chunks[i, j] = new Chunk();
                }
            }
        }

        /// <summary>
        /// Must run after Initialize, because it adds props to chunk lists. The current level index
        /// picks the prop, animated-prop and lever/door XML paths from the game's path tables.
        /// </summary>
        public void LoadModel(Model _model)
        {
            m_baseModels = _model;

            // Load proper map.
            int xmlLoad = (int)Global.Game.gameLevel;

            // Load Props & Animated Props
            m_props = Global.ScreenManager.Game.Content.Load<XMLGameLibrary.Prop[]>(Global.Game.XMLPaths[xmlLoad]);
            PropAnim[] staticAnimProps = Global.ScreenManager.Game.Content.Load<PropAnim[]>(Global.Game.AnimXMLPaths[xmlLoad]);

            m_leverDoors = Global.ScreenManager.Game.Content.Load<LeverDoor[]>(Global.Game.LeverDoorXMLPaths[(int)Global.Game.gameLevel]);

            int index;
            // Each record whose Model equals a mesh name takes that mesh's index as its ID. If
            // several meshes share a name, the highest index wins because later meshes overwrite
            // earlier ones. Records that match no mesh keep the ID they were loaded with.
            for (index = 0; index < m_baseModels.Meshes.Count; ++index)
            {
                for (int j = 0; j < m_props.Length; ++j)
                {
                    if (m_props[j].Model == m_baseModels.Meshes[index].Name)
                    {
                        m_props[j].ID = index;
                    }
                }

                for (int j = 0; j < staticAnimProps.Length; ++j)
                {
                    if (staticAnimProps[j].Model == m_baseModels.Meshes[index].Name)
                    {
                        staticAnimProps[j].ID = index;
                    }
                }

                // Get the levers and doors assigned ids too
                for (int j = 0; j < m_leverDoors.Length; ++j)
                {
                    for (int k = 0; k < m_leverDoors[j].Doors.Length; k++)
                    {
                        if (m_leverDoors[j].Doors[k].Model == m_baseModels.Meshes[index].Name)
                        {
                            m_leverDoors[j].Doors[k].ID = index;
                        }
                    }

                    for (int k = 0; k < m_leverDoors[j].Levers.Length; k++)
                    {
                        if (m_leverDoors[j].Levers[k].Model == m_baseModels.Meshes[index].Name)
                        {
                            m_leverDoors[j].Levers[k].ID = index;
                        }
                    }
                }
            }

            // Set static props' chunks
            for (int i = m_props.Length - 1; i >= 0; i--)
            {
                // Only records whose ID lies inside the mesh range become StaticProps. The loop
                // runs from the last record, so each chunk's list holds props in reverse XML
                // order. A record's Chunk X and Y must lie within 0 to 225.
                if (m_props[i].ID < m_baseModels.Meshes.Count)
                {
                    StaticProp prop = new StaticProp(m_props[i].Transform);
                    prop.ID = m_props[i].ID;
                    prop.Mesh = m_baseModels.Meshes[prop.ID];
                    prop.TextureName = m_props[i].Texture;
                    // Only the effect of the mesh's first part is kept.
                    prop.Effect = m_baseModels.Meshes[prop.ID].MeshParts[0].Effect;

                    prop.Init(m_baseModels.Meshes[prop.ID]);
                    m_chunks[(int)m_props[i].Chunk.X, (int)m_props[i].Chunk.Y].Props.Add(prop);
                }
            }

            // Set animated props' chunk
            for (int i = staticAnimProps.Length - 1; i >= 0; i--)
            {
                // Uses the same ID filter and reverse order as the static props; these go into the
                // chunk's AnimProps list.
                if (staticAnimProps[i].ID < m_baseModels.Meshes.Count)
                {
                    AnimatedProp prop = new AnimatedProp(staticAnimProps[i]);
                    prop.ID = staticAnimProps[i].ID;
                    prop.Mesh = m_baseModels.Meshes[prop.ID];
                    prop.TextureName = staticAnimProps[i].Texture;

                    prop.Init();
                    m_chunks[(int)staticAnimProps[i].Chunk.X, (int)staticAnimProps[i].Chunk.Y].AnimProps.Add(prop);
                }
            }

            // Evaluate minimum values for all axes.
            for (int i = 0; i < m_props.Length; ++i)
            {
                Vector3 pos = m_props[i].Transform.Translation;

                // m_basePosition starts at zero, so X can only move below zero (to the smallest
                // prop X) and Y only above zero (to the largest prop Y); Z is forced to 0.
                if (pos.X < m_basePosition.X)
                {
                    m_basePosition.X = pos.X;
                }
                if (pos.Y > m_basePosition.Y)
                {
                    m_basePosition.Y = pos.Y;
                }

                m_basePosition.Z = 0;
            }

            // Example: a smallest X of -200 and a largest Y of 100 give -12.5 and 6.25, which
            // truncate to -12 and 6, so m_baseChunk becomes [12, 6].
            Vector3 calcPos = m_basePosition;
            calcPos.X /= 16;
            calcPos.Y /= 16;

            m_baseChunk[0] = Math.Abs((int)calcPos.X);
            m_baseChunk[1] = Math.Abs((int)calcPos.Y);

            // Until Update first recomputes the window, it spans the whole grid.
            m_iX = 0;
            m_limitX = m_chunks.GetLength(0);

            m_iY = 0;
            m_limitY = m_chunks.GetLength(1);

            LoadLeverDoors();
        }

        /// <summary>
        /// Builds Door and Lever objects for each lever/door group from the mesh IDs assigned in
        /// LoadModel, so m_baseModels and m_leverDoors must already be set. All levers of a group
        /// share that group's door array.
        /// </summary>
        protected void LoadLeverDoors()
        {
            // Load Lever & Door Pairs

            XMLGameLibrary.Door dr;
            XMLGameLibrary.Lever lv;
            Evnelio.Door[] doorArray = new Evnelio.Door[2];
            Evnelio.Lever lever;

            int leverID = 0; // set the ID of the lever
            for (int i = 0; i < m_leverDoors.Length; i++)
            {
                // A fresh two-slot array is made for each group, so a group may list at most two
                // doors; a third would index past the end.
                doorArray = new Evnelio.Door[2];

                for (int j = 0; j < m_leverDoors[i].Doors.Length; j++)
                {
                    dr = m_leverDoors[i].Doors[j];
                    doorArray[j] = new Evnelio.Door(dr.Transform, dr.MovementVector, dr.MovementSpeed);
                    // A door counts as a trap door only when its texture name is exactly
                    // "tex_trap".
                    doorArray[j].TrapDoor = dr.Texture == "tex_trap";
                    // Only the group's first door is passed true.
                    doorArray[j].InitPolygon(j > 0 ? false : true);

                    doorArray[j].ID = dr.ID;
                    doorArray[j].Mesh = m_baseModels.Meshes[doorArray[j].ID];
                    doorArray[j].Rotate = dr.Rotate;
                    doorArray[j].Effect = m_baseModels.Meshes[doorArray[j].ID].MeshParts[0].Effect;
                    doorArray[j].Time = dr.Time;
                    doorArray[j].LeversNeeded = dr.LeversNeeded;
                    m_doors.Add(doorArray[j]);
                }

                for (int j = 0; j < m_leverDoors[i].Levers.Length; j++)
                {
                    lv = m_leverDoors[i].Levers[j];
                    lever = new Evnelio.Lever(lv.Transform, lv.MovementVector, lv.MovementSpeed, leverID);
                    // The lever's flags come from substrings of its texture name: "big" sets
                    // StrNeeded and "HP" sets IsLife.
                    lever.StrNeeded = m_leverDoors[i].Levers[j].Texture.Contains("big");
                    lever.IsLife = m_leverDoors[i].Levers[j].Texture.Contains("HP");
                    // LeverID is the lever's position in m_levers across all groups, and the quest
                    // manager is queried with it. Because m_levers starts empty, it equals the
                    // leverID counter passed to the constructor.
                    lever.LeverID = m_levers.Count;
                    lever.Mesh = m_baseModels.Meshes[lv.ID];
                    // Levers share the group's door array, which lets DeactivateLevers find every
                    // lever of a group through Doors[0].
                    lever.Doors = doorArray;
                    lever.Effect = m_baseModels.Meshes[lv.ID].MeshParts[0].Effect;

                    lever.OnGround = lv.OnGround;

                    // Levers that the quest manager reports as open for this level get
                    // Activate(false) at load.
                    if (Global.QuestManager.IsLeverOpen((int)Global.Game.gameLevel, lever.LeverID))
                    {
                        lever.Activate(false);
                    }

                    m_levers.Add(lever);

                    leverID++;
                }
            }

            // A life container is placed at a fixed position only on these three levels, and only
            // while the quest manager's flag for that level is false; otherwise m_lifeContainer
            // stays null.
            if (Global.Game.gameLevel == GameplayScreen.GameLevel.NECRO && Global.QuestManager.LifeNecro == false)
            {
                m_lifeContainer = new LifeContainer(new Vector3(5.0f, 42.0f, 0.0f));
            }
            else if (Global.Game.gameLevel == GameplayScreen.GameLevel.CASTLE
                && Global.QuestManager.LifeCastle == false)
            {
                m_lifeContainer = new LifeContainer(new Vector3(-18.0f, 115.0f, 0.0f));
            }
            else if (Global.Game.gameLevel == GameplayScreen.GameLevel.MINE
                && Global.QuestManager.LifeMine == false)
            {
                m_lifeContainer = new LifeContainer(new Vector3(-194.0f, -109.0f, 0.0f));
            }
        }

        /// <summary>
        /// Must follow LoadModel. The polygon list ends up as the collider polygons first, then
        /// each door's polygon, then each lever's, all built in LoadLeverDoors.
        /// </summary>
        public void LoadCollider(Model _model)
        {
            m_collider = _model;

            GeneratePolygons();

            foreach (var item in m_doors)
            {
                m_polygons.Add(item.Polygon);
            }

            foreach (var lever in m_levers)
            {
                m_polygons.Add(lever.Polygon);
            }
        }

        /// <summary>
        /// Creates polygons based on collision model that is loaded.
        /// </summary>
        private void GeneratePolygons()
        {
            Evnelio.Physics.Polygon poly = new Evnelio.Physics.Polygon();
            // Vertex data is read only from the first mesh part's buffer. The slicing below
            // assumes each mesh has as many vertices as that part and that the meshes lie one
            // after another in the buffer, with mesh n starting at float pointCount * n.
            int vertexStride = m_collider.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride;
            int vertexBufferSize = m_collider.Meshes[0].MeshParts[0].NumVertices * vertexStride;
            // pointCount counts floats per mesh, not vertices. Example: a 32-byte stride and 4
            // vertices give 128 bytes, which is 32 floats.
            int pointCount = vertexBufferSize / sizeof(float);
            float[] vertices = new float[pointCount * m_collider.Meshes.Count];
            m_collider.Meshes[0].MeshParts[0].VertexBuffer.GetData<float>(vertices);

            int index = 0;
            foreach (var mesh in m_collider.Meshes)
            {
                poly = new Physics.Polygon();
                // Steps one vertex at a time (stride / 4 floats); with the example above, i takes
                // the values 0, 8, 16 and 24, giving 4 points.
                for (int i = 0; i < pointCount; i += vertexStride / 4)
                {
                    // Each point takes the vertex's first and third floats (model X and Z) and
                    // adds the parent bone's X and Y translation, mapping the model's X-Z plane
                    // into the 2D physics plane.
                    poly.Points.Add(new Vector2(vertices[pointCount * index + i] + mesh.ParentBone.Transform.Translation.X,
                        vertices[pointCount * index + i + 2] + mesh.ParentBone.Transform.Translation.Y));

                    poly.Tag = "Level";
                }
                poly.BuildEdgesOrdered();
                poly.CalculateCenter = false;

                m_polygons.Add(poly);

                index++;
            }

            // Rebuilds the edges of every polygon in the list, including any added before this
            // call.
            foreach (var item in m_polygons)
            {
                item.BuildEdgesOrdered();
            }
        }

        /// <summary>
        /// Releases the chunks, doors, levers and life container, then drops the model, props and
        /// chunk grid. Update and the draw methods index m_chunks, so they must not run after this.
        /// </summary>
        public virtual void Destroy()
        {
            foreach (Chunk chunk in m_chunks)
            {
                chunk.Dispose();
            }

            foreach (var item in m_doors)
            {
                item.Destroy();
            }

            foreach (var lever in m_levers)
            {
                lever.Destroy();
            }

            if (m_lifeContainer != null)
            {
                m_lifeContainer.Destroy();
            }

            m_baseModels = null;
            m_props = null;
            m_propsAnims = null;
            m_chunks = null;
        }

        /// <summary>
        /// Updates props only inside the current chunk window, but updates every door, every lever
        /// and the life container regardless of distance; the window for later frames is recomputed
        /// at the end.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Update props.
            for (int i = m_iX; i < m_limitX; ++i)
            {
                for (int j = m_iY; j < m_limitY; ++j)
                {
                    if (m_chunks[i, j].Props != null)
                    {
                        for (int k = 0; k < m_chunks[i, j].Props.Count; ++k)
                        {
                            m_chunks[i, j].Props[k].Update(gameTime);
                        }
                    }

                    if (m_chunks[i, j].AnimProps != null)
                    {
                        for (int k = 0; k < m_chunks[i, j].AnimProps.Count; ++k)
                        {
                            m_chunks[i, j].AnimProps[k].Update(gameTime);
                        }
                    }
                }
            }

            foreach (var item in m_doors)
            {
                item.Update();
            }

            foreach (var item in m_levers)
            {
                item.Update(gameTime);
            }

            if (m_lifeContainer != null)
            {
                m_lifeContainer.Update(gameTime);
            }
            Vector3 calcPos;
            m_frameSkip++;
            if (m_frameSkip >= FRAME_SKIP)
            {
                m_frameSkip = 0;

                // Calculate chunk position.
                calcPos = Global.Game.Player.Position3d + new Vector3(0, 0.1f, 0);
                // The player position, raised 0.1 on Y, is scaled to 16-unit chunks and Y is
                // flipped. Example: X -40 and Y -50 give X -2.5 and Y -3.11875, which flips to
                // 3.11875.
                calcPos.X /= 16;
                calcPos.Y /= 16;
                calcPos.Y = -calcPos.Y;

                // X is rounded half away from zero before truncation: -2.5 becomes -3.0 and
                // truncates to -3.
                if (calcPos.X < 0)
                {
                    calcPos.X -= 0.5f;
                }
                else
                {
                    calcPos.X += 0.5f;
                }

                // A positive Y is raised by one, so 3.11875 becomes 4.11875 and truncates to 4.
                // With m_baseChunk [12, 6], the player chunk is [9, 10].
                if (calcPos.Y > 0)
                {
                    calcPos.Y += 1;
                }

                m_playerChunk[0] = (int)calcPos.X + m_baseChunk[0];
                m_playerChunk[1] = (int)calcPos.Y + m_baseChunk[1];

                // The window covers columns from four before to four after the player's chunk and
                // rows from three before to two after, since the limits are exclusive, and each
                // bound is clamped to 0 to 226. For player chunk [9, 10] that is x 5 to 13 and y 7
                // to 12.
                if (m_firstFrame == false)
                {
                    ///////////////////
                    // X - Axis
                    m_iX = m_playerChunk[0] - 4;
                    m_iX = (int)MathHelper.Clamp(m_iX, 0, m_chunks.GetLength(0));

                    m_limitX = m_playerChunk[0] + 5;
                    m_limitX = (int)MathHelper.Clamp(m_limitX, 0, m_chunks.GetLength(0));

                    ///////////////////
                    // Y - Axis
                    m_iY = m_playerChunk[1] - 3;
                    m_iY = (int)MathHelper.Clamp(m_iY, 0, m_chunks.GetLength(1));

                    m_limitY = m_playerChunk[1] + 3;
                    m_limitY = (int)MathHelper.Clamp(m_limitY, 0, m_chunks.GetLength(0));
                }
                else
                {
                    m_iX = 0;
                    m_limitX = m_chunks.GetLength(0);

                    m_iY = 0;
                    m_limitY = m_chunks.GetLength(1);
                }
            }
        }

        /// <summary>
        /// Opaque pass. Static props draw only when Drawable or on their first frame, while
        /// animated props always draw with the shared scrolling-texture effect. Doors and levers
        /// are drawn from last to first and told whether this is the level's first frame.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Opaque draw - Remove transparent and additive
            for (int i = m_iX; i < m_limitX; ++i)
            {
                for (int j = m_iY; j < m_limitY; ++j)
                {
                    if (m_chunks[i, j].Props != null)
                    {
                        for (int k = 0; k < m_chunks[i, j].Props.Count; ++k)
                        {
                            if (m_chunks[i, j].Props[k].Type == DrawType.OPAQUE)
                            {
                                if (m_chunks[i, j].Props[k].Drawable || m_chunks[i, j].Props[k].IsFirstFrame)
                                {
                                    m_chunks[i, j].Props[k].Draw();
                                }
                            }
                        }
                    }

                    if (m_chunks[i, j].AnimProps != null)
                    {
                        for (int k = 0; k < m_chunks[i, j].AnimProps.Count; ++k)
                        {
                            if (m_chunks[i, j].AnimProps[k].Type == DrawType.OPAQUE)
                            {
                                m_chunks[i, j].AnimProps[k].Draw(m_effect);
                            }
                        }
                    }
                }
            }

            for (int i = m_doors.Count - 1; i >= 0; i--)
            {
                m_doors[i].Draw(m_firstFrame);
            }

            for (int i = m_levers.Count - 1; i >= 0; i--)
            {
                m_levers[i].Draw(gameTime, m_firstFrame);
            }

            if (m_lifeContainer != null)
            {
                m_lifeContainer.Draw(gameTime);
            }
            
            // Sorry
            for (int i = 0; i < m_chunks[0, 0].Props.Count; i++)
            {
                // Opaque props of chunk (0, 0) are drawn every frame, whatever the window.
                if (m_chunks[0, 0].Props[i].Type == DrawType.OPAQUE)
                {
                    m_chunks[0, 0].Props[i].Draw();
                }
            }
        }

        /// <summary>
        /// Transparent pass over the same window. Unlike the opaque pass, static props here draw
        /// without the Drawable or first-frame check.
        /// </summary>
        public void DrawAlpha()
        {
            // Transparent
            for (int i = m_iX; i < m_limitX; ++i)
            {
                for (int j = m_iY; j < m_limitY; ++j)
                {
                    if (m_chunks[i, j].Props != null)
                    {
                        for (int k = 0; k < m_chunks[i, j].Props.Count; ++k)
                        {
                            if (m_chunks[i, j].Props[k].Type == DrawType.ALPHA)
                            {
                                m_chunks[i, j].Props[k].Draw();
                            }
                        }
                    }

                    if (m_chunks[i, j].AnimProps != null)
                    {
                        for (int k = 0; k < m_chunks[i, j].AnimProps.Count; ++k)
                        {
                            if (m_chunks[i, j].AnimProps[k].Type == DrawType.ALPHA)
                            {
                                m_chunks[i, j].AnimProps[k].Draw(m_effect);
                            }
                        }
                    }
                }
            }
            
            // Sorry
            for (int i = 0; i < m_chunks[0, 0].Props.Count; i++)
            {
                // Transparent props of chunk (0, 0), drawn whatever the window.
                if (m_chunks[0, 0].Props[i].Type == DrawType.ALPHA)
                {
                    m_chunks[0, 0].Props[i].Draw();
                }
            }
        }

        /// <summary>
        /// Additive pass over the same window, followed by the additive props of chunk (0, 0); this
        /// is the only place the first-frame flag is cleared.
        /// </summary>
        public void DrawAdditive()
        {
            // Additive
            for (int i = m_iX; i < m_limitX; ++i)
            {
                for (int j = m_iY; j < m_limitY; ++j)
                {
                    if (m_chunks[i, j].Props != null)
                    {
                        for (int k = 0; k < m_chunks[i, j].Props.Count; ++k)
                        {
                            if (m_chunks[i, j].Props[k].Type == DrawType.ADDITIVE)
                            {
                                m_chunks[i, j].Props[k].Draw();
                            }
                        }
                    }

                    if (m_chunks[i, j].AnimProps != null)
                    {
                        for (int k = 0; k < m_chunks[i, j].AnimProps.Count; ++k)
                        {
                            if (m_chunks[i, j].AnimProps[k].Type == DrawType.ADDITIVE)
                            {
                                m_chunks[i, j].AnimProps[k].Draw(m_effect);
                            }
                        }
                    }
                }
            }
            
            // Sorry
            for (int i = 0; i < m_chunks[0, 0].Props.Count; i++)
            {
                if (m_chunks[0, 0].Props[i].Type == DrawType.ADDITIVE)
                {
                    m_chunks[0, 0].Props[i].Draw();
                }
            }
            // Clearing the flag here lets the next recomputation in Update narrow the window from
            // the full grid to the player's surroundings.
            if (m_firstFrame)
            {
                m_firstFrame = false;
            }
        }

        /// <summary>
        /// Draws, with the shared effect, each entry of m_propsAnims whose ID equals the given mesh
        /// index.
        /// </summary>
        protected void DrawProps(int _index)
        {
            for (int i = 0; i < m_propsAnims.Length; ++i)
            {
                if (m_propsAnims[i].ID == _index)
                {
                    m_propsAnims[i].Draw(m_effect);
                }
            }
        }

        protected void DrawMesh(int _index, Matrix _transform)
        {

        }

        public List<Evnelio.Physics.Polygon> Polygons
        {
            get { return m_polygons; }
        }

        public List<Evnelio.Lever> Levers
        {
            get { return m_levers; }
        }

        /// <summary>
        /// Returns the array itself, so callers see later recomputations and can change its
        /// contents.
        /// </summary>
        public int[] PlayerChunk
        {
            get { return m_playerChunk; }
        }

        /// <summary>
        /// Levers are compared on Doors[0], so only the first door of a group matches, and that
        /// deactivates every lever of the group.
        /// </summary>
        public void DeactivateLevers(Evnelio.Door _door)
        {
            for (int i = 0; i < m_levers.Count; i++)
            {
                if (m_levers[i].Doors[0] == _door)
                {
                    m_levers[i].Deactivate();
                }
            }
        }

        /// <summary>
        /// _id is an index into m_doors, which lists doors group by group in XML order.
        /// </summary>
        public void OpenDoor(int _id)
        {
            m_doors[_id].Activate(true);
        }
    }
}
