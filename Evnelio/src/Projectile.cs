/*
 * A projectile that follows a Bézier curve through control points, moving a 2D position and a
 * collision polygon and copying the position into a 3D one for its mesh, trail and particle
 * effects. Shoot places it at the first point and derives a per-length speed. Update advances it
 * along the curve and tests it against the global collider list; on a hit, Hit disables it and
 * starts the optional explosion emitter for the explosion settings' duration. Rendering is split
 * between Draw for the mesh and DrawAdditive for the effects. Both passes, like Update, skip a
 * projectile far from the player except on its first frame.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Evnelio.Particles;
using Evnelio.Physics;
#endregion

namespace Evnelio
{
    class Projectile
    {
        #region Fields

        /// <summary>
        /// UPDATE_DISTANCE is compared with a squared distance, so the cutoff radius is 30 units.
        /// </summary>
        protected const float DEFAULT_GRAVITY = 1.5f,
                              UPDATE_DISTANCE = 900;
        /// <summary>
        /// Collider tag that counts as a target hit; any other tag except "Level" is ignored.
        /// </summary>
        protected string m_target = "Player";
        protected ModelMesh m_mesh;
        protected Texture2D m_texture;

        protected ParticleEmitter m_particleEmitter;
        protected ParticleSystem m_particleSystem;

        protected ParticleEmitter m_explosionEmitter;
        protected ParticleSystem m_explosionSystem;
        protected float m_explosionTime,
                        m_explosionTimer;

        protected TrailRenderer m_trailRenderer;

        protected int m_damage;

        protected Matrix m_rotationMatrix;
        /// <summary>
        /// m_position starts 2000 units below the origin until Shoot moves it.
        /// </summary>
        protected Vector2 m_position = new Vector2(0.0f, -2000.0f),
                          m_velocity;
        protected Vector3 m_position3d = Vector3.Zero;

        protected Polygon m_polygon = new Polygon();

        protected Vector2[] m_points;
        protected float m_speed;

        /// <summary>
        /// m_lerpValue is the curve parameter. It runs from 0 at the first control point to 1 at
        /// the last.
        /// </summary>
        protected float m_scale = 1.0f,
                        m_lerpValue;
        protected float m_distToPlayerSqr;

        protected float m_gravity = DEFAULT_GRAVITY;
        protected bool m_gravityEnabled;

        /// <summary>
        /// m_firstFrame forces one update and draw whatever the distance. Draw clears it after the
        /// first mesh draw.
        /// </summary>
        protected bool m_enabled,
                       m_updatableDrawable,
                       m_firstFrame = true,
                       m_checkCollision = true;

        #endregion
        #region Methods

        public Projectile()
        {
            // A default Matrix is all zeros, not the identity. A real rotation is only written
            // once Update moves the projectile along its path.
            m_rotationMatrix = new Matrix();
            m_polygon.Tag = "Projectile";
        }

        public virtual void Destroy()
        {
            if (m_particleSystem != null)
            {
                m_particleSystem.Dispose();
            }

            if (m_explosionSystem != null)
            {
                m_explosionSystem.Dispose();
            }
        }

        public virtual void Update(GameTime gameTime, bool _first)
        {
            Vector2 playerPos = Global.Game.Player.Position;
            // Squared distance avoids a square root and matches the squared UPDATE_DISTANCE.
            Vector2.DistanceSquared(ref m_position, ref playerPos, out m_distToPlayerSqr);
            m_updatableDrawable = m_distToPlayerSqr < UPDATE_DISTANCE || m_firstFrame;

            // _first lets the caller force an update even when the projectile is out of range.
            if (m_updatableDrawable || _first)
            {
                if (m_enabled)
                {
                    if (m_lerpValue < 1)
                    {
                        // m_speed is the launch speed divided by the path length. With a path
                        // length of 20 and a launch speed of 10, m_speed is 0.5, and the curve is
                        // finished once the accumulated DeltaTime reaches 2.
                        m_lerpValue += m_speed * Global.Game.DeltaTime;

                        Vector2 _nextPoint = Bezier(m_points, m_lerpValue);

                        // Velocity is the displacement to the next curve point for this frame, not
                        // a rate. It is added to the position below.
                        m_velocity = _nextPoint - m_position;

                        Vector2 _up = new Vector2(0, 1);

                        // The angle between up (0,1) and the direction of travel. Moving straight
                        // up gives 0, and moving right gives π/2 (atan2(1,0) − atan2(0,1)).
                        float _rot = (float)Math.Atan2(_up.Y, _up.X) - (float)Math.Atan2(m_velocity.Y, m_velocity.X);
                        m_rotationMatrix = Matrix.CreateFromYawPitchRoll(0, 0, -_rot);
                    }

                    // Once m_lerpValue reaches 1, the last velocity keeps being applied every
                    // frame. The projectile therefore carries on past the end of the curve until
                    // something hits it.
                    m_position += m_velocity;
                    // The polygon is moved by the same delta so the collision shape stays on the
                    // projectile.
                    m_polygon.Offset(m_velocity);

                    if (m_checkCollision)
                    {
                        CheckCollisions();
                    }

                    // Gravity changes m_velocity, but while on the curve the velocity is
                    // recomputed each frame, so gravity only has a lasting effect after the curve
                    // ends.
                    if (m_gravityEnabled)
                    {
                        Gravity();
                    }
                }

                // m_particleSystem is used without a null check here. Whenever a particle emitter
                // is assigned, its system must be assigned too.
                if (m_particleEmitter != null)
                {
                    m_particleEmitter.Update(gameTime, m_position3d);
                    m_particleSystem.SetCamera(Global.Game.View, Global.Game.Projection);
                }

                if (m_trailRenderer != null)
                {
                    m_trailRenderer.Position = m_position3d;
                    m_trailRenderer.Up = m_rotationMatrix.Right;
                    m_trailRenderer.Update();
                }

                if (m_explosionEmitter != null)
                {
                    // The explosion emitter runs for m_explosionTime, taken from its system's
                    // settings in Shoot, and is then switched off. As above, an explosion emitter
                    // requires an explosion system.
                    if (m_explosionTimer < m_explosionTime)
                    {
                        m_explosionEmitter.Update(gameTime, m_explosionEmitter.Position);
                        m_explosionTimer += Global.Game.DeltaTime;
                    }
                    else if (m_explosionEmitter.Enabled)
                    {
                        m_explosionEmitter.Enabled = false;
                    }

                    m_explosionSystem.SetCamera(Global.Game.View, Global.Game.Projection);
                }
            }

            // This copy runs last, so the trail and emitters above used the previous frame's
            // position. Z is never written here.
            m_position3d.X = m_position.X;
            m_position3d.Y = m_position.Y;
        }

        protected virtual void CheckCollisions()
        {
            bool _hitTarget = false;
            bool _hitWall = false;
            PolygonCollisionResult _r = new PolygonCollisionResult();

            Polygon _collider;
            Vector2 _polyCenter = m_polygon.Center;

            for (int i = 0; i < Global.Game.ColliderList.Count; i++)
            {
                _collider = Global.Game.ColliderList[i];

                if (_collider != null && _collider.Enabled && _collider.Edges.Count > 0)
                {
                    Vector2 _center = _collider.Center;
                    float _distX = ((_polyCenter.X > _center.X) ? _polyCenter.X - _center.X : _center.X - _polyCenter.X);
                    float _distY = ((_polyCenter.Y > _center.Y) ? _polyCenter.Y - _center.Y : _center.Y - _polyCenter.Y);

                    // Cheap broad check: the distances between the two centres must be inside the
                    // collider's detection extents before the full polygon test runs.
                    if (_distX < _collider.DetectXDistance && _distY < _collider.DetectYDistance)
                    {
                        _r.WillIntersect = false;
                        // Passing m_velocity makes the test consider the move just made.
                        _r = CollisionDetection.PolygonCollision(ref m_polygon, ref _collider, ref m_velocity);

                        if (_r.WillIntersect)
                        {
                            // Hits are collected across the whole list and handled after the loop.
                            // Each handler runs at most once per frame, target first, so touching
                            // both the target and a wall calls Hit twice.
                            if (_collider.Tag == m_target)
                            {
                                _hitTarget = true;
                            }
                            else if (_collider.Tag == "Level")
                            {
                                _hitWall = true;
                            }
                        }
                    }
                }
            }

            if (_hitTarget)
            {
                HitTarget();
            }

            if (_hitWall)
            {
                HitWall();
            }
        }

        protected virtual void HitTarget()
        {
            Hit();
            // Damage always goes to Global.Game.Player, whatever m_target names.
            Global.Game.Player.DamageBlock(m_damage, m_position, m_position3d, true, false);
        }

        protected virtual void HitWall()
        {
            Hit();
        }

        protected virtual void Hit()
        {
            // Disabling stops movement, collision and mesh drawing. The effects keep updating so
            // the explosion can play out.
            m_enabled = false;

            if (m_particleEmitter != null)
                m_particleEmitter.Enabled = false;

            if (m_explosionEmitter != null)
            {
                m_explosionEmitter.Position = m_position3d;
                m_explosionEmitter.Enabled = true;
                m_explosionTimer = 0;
            }

            if (m_trailRenderer != null)
            {
                m_trailRenderer.enabled = false;
            }
        }

        protected void Gravity()
        {
            m_velocity.Y -= m_gravity * Global.Game.DeltaTime;
        }

        public virtual void Draw(GameTime gameTime, bool _first)
        {
            if (m_mesh != null)
            {
                // The mesh is drawn when the projectile is active, or on its first frame, and only
                // while it is in range.
                if (m_enabled || m_firstFrame)
                {
                    if (m_updatableDrawable)
                    {
                        // Only the first mesh part's effect is configured. That effect must expose
                        // WorldViewProj, DiffuseColor and Texture parameters. m_scale does not
                        // enter the transform.
                        Effect _effect = m_mesh.MeshParts[0].Effect;

                        if (m_firstFrame)
                        {
                            m_firstFrame = false;
                        }

                        _effect.Parameters["WorldViewProj"].SetValue(Global.Game.World * m_rotationMatrix * Matrix.CreateTranslation(m_position3d) * Global.Game.ViewProj);

                        _effect.Parameters["DiffuseColor"].SetValue(Vector4.One);
                        _effect.Parameters["Texture"].SetValue(m_texture);

                        m_mesh.Draw();
                    }
                }
            }
        }

        public virtual void DrawAdditive(GameTime gameTime, bool _first)
        {
            // The additive pass ignores m_enabled, so the trail and the explosion stay visible
            // after a hit.
            if (m_updatableDrawable)
            {
                if (m_trailRenderer != null)
                {
                    m_trailRenderer.Draw(gameTime);
                }

                if (m_particleSystem != null)
                {
                    m_particleSystem.Draw(gameTime);
                }

                if (m_explosionSystem != null)
                {
                    m_explosionSystem.Draw(gameTime);
                }
            }
        }

        /// <summary>
        /// _points needs at least two entries whose total segment length is non-zero. PathLength
        /// feeds a division, and Bezier needs two points in its table.
        /// </summary>
        public virtual void Shoot(Vector2[] _points, float _speed, int _damage)
        {
            m_damage = _damage;

            m_position = _points[0];
            // Shifts the polygon so its centre lands on the first control point.
            m_polygon.Offset(m_position - m_polygon.Center);
            m_points = _points;
            m_lerpValue = 0.0f;
            m_speed = _speed / PathLength();

            m_enabled = true;

            if (m_trailRenderer != null)
            {
                m_trailRenderer.Position = m_position3d;
                m_trailRenderer.enabled = true;
            }

            if (m_particleEmitter != null)
            {
                m_particleEmitter.Enabled = true;
            }

            if (m_trailRenderer != null)
            {
                m_trailRenderer.Reset();
            }

            if (m_explosionSystem != null)
            {
                // The explosion lasts as long as its particle settings' Duration, in seconds.
                m_explosionTime = (float)m_explosionSystem.Settings.Duration.TotalSeconds;
            }
        }

        public int Damage
        {
            get { return m_damage; }
            set { m_damage = value; }
        }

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

        public ParticleEmitter ParticleEmitter
        {
            get { return m_particleEmitter; }
            set { m_particleEmitter = value; }
        }

        public ParticleSystem ParticleSystem
        {
            get { return m_particleSystem; }
            set { m_particleSystem = value; }
        }

        public ParticleEmitter ExplosionEmitter
        {
            get { return m_explosionEmitter; }
            set { m_explosionEmitter = value; }
        }

        public ParticleSystem ExplosionSystem
        {
            get { return m_explosionSystem; }
            set { m_explosionSystem = value; }
        }

        public TrailRenderer TrailRenderer
        {
            get { return m_trailRenderer; }
            set { m_trailRenderer = value; }
        }

        public Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public Vector3 Position3d
        {
            get { return m_position3d; }
        }

        public float Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        public Polygon Polygon
        {
            get { return m_polygon; }
            set { m_polygon = value; }
        }

        public bool CheckCollision
        {
            get { return m_checkCollision; }
            set { m_checkCollision = value; }
        }

        public float GravityValue
        {
            get { return m_gravity; }
            set { m_gravity = value; }
        }

        public bool GravityEnabled
        {
            get { return m_gravityEnabled; }
            set { m_gravityEnabled = value; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>
        /// Sums the straight segments between control points. A Bézier curve is never longer than
        /// this polygon, so the actual speed along the curve is at most the launch speed. For
        /// (0,0), (3,4), (6,0) the length is 5 + 5 = 10.
        /// </summary>
        protected float PathLength()
        {
            float _length = 0;

            for (int i = 0; i < m_points.Length - 1; i++)
            {
                _length += Vector2.Distance(m_points[i], m_points[i + 1]);
            }

            return _length;
        }

        /// <summary>
        /// De Casteljau evaluation. Row 0 of the table holds the points, and each later row
        /// linearly interpolates adjacent pairs of the row above. The final interpolation of the
        /// last row's two entries gives the point. For (0,0), (2,2), (4,0) at t = 0.5, row 1 is
        /// (1,1) and (3,1), and the result is (2,1). With two points, no rows are filled and the
        /// result is a plain linear interpolation.
        /// </summary>
        protected Vector2 Bezier(Vector2[] _points, float _t)
        {
            Vector2[,] _table = new Vector2[_points.Length - 1, _points.Length];
            Vector2 _result = Vector2.Zero;

            int i, j;

            for (i = 0; i < _points.Length; i++)
            {
                _table[0, i] = _points[i];
            }

            for (i = 1; i < _table.GetLength(0); i++)
            {
                for (j = 0; j < _table.GetLength(1) - i; j++)
                {
                    _table[i, j] = Vector2.Lerp(_table[i - 1, j], _table[i - 1, j + 1], _t);
                }
            }

            _result = Vector2.Lerp(_table[_table.GetLength(0) - 1, 0], _table[_table.GetLength(0) - 1, 1], _t);
            return _result;
        }

        #endregion
    }
}
