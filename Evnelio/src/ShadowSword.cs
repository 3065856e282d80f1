/*
 * Plays one shadow sword strike: a model slides from a start point to an end point while its
 * colour rises and falls, and it damages enemies inside a box beside the player once. Start picks
 * one of three poses, avoiding the one the caller passes in, stores the player's position and
 * facing, and resets the timers. Update advances the slide and the colour for half a second and
 * then calls UpdateHit. UpdateHit deals the hit once 0.15 seconds have passed. DrawAdditive draws
 * the model at the current position, rotation and colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Evnelio.Physics;

namespace Evnelio
{
    class ShadowSword
    {
        protected const float HIT_WIDTH = 5.2f, HIT_LHEIGHT = 1, HIT_HEIGHT = 3;
        protected Model m_model;

        protected Vector2 m_position;
        protected Vector2 m_lastPosition;
        protected Vector2 m_startPlayerPosition;
        protected int m_startPlayerFacing;
        protected Vector3 m_position3d;

        protected float m_rotation;

        protected int m_currentIndex;

        protected Polygon m_hitPolygon = new Polygon();
        /// <summary>
        /// The three arrays share one index per pose: rotation, start offset and end offset; Start
        /// mirrors the rotation and the X offsets by the facing.
        /// </summary>
        protected float[] m_rotations = new float[]{1.5708f, 1.9548f, 1.1694f};
        protected Vector3[] m_startPositions = new Vector3[]{Vector3.Zero, new Vector3(2, 2, 0), new Vector3(2, -2, 0)};
        protected Vector3[] m_endPositions = new Vector3[]{new Vector3(-3.5f, 0, 0), new Vector3(-3.5f, 0, 0), new Vector3(-3.5f, 0, 0)};

        protected Vector3 m_startPosition;
        protected Vector3 m_endPosition;

        protected float m_lifeTime = 0.5f;
        protected float m_hitTime = 0.15f;
        protected float m_lifeTimer = 1; // To kick it off.

        protected float m_positionLerp = 0;
        protected float m_positionLerpSpeed = 8;

        protected Vector3 m_startColor = Vector3.Zero;
        protected Vector3 m_endColor = Vector3.One;

        protected Vector3 m_color;

        protected float m_colorLerp = 0;
        protected float m_colorLerpSpeed = 4;

        /// <summary>
        /// This starts true so UpdateHit does nothing before Start clears it; UpdateHit sets it
        /// again on the hit, so each Start deals damage at most once.
        /// </summary>
        protected bool m_hasHit = true;
        protected int m_damage = 5;

        public ShadowSword()
        {
            m_model = Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordRunesBack");

            // Placeholder points only; UpdateHit overwrites all four and rebuilds the edges before
            // each use.
            m_hitPolygon.Points.Add(new Vector2(0, HIT_LHEIGHT));
            m_hitPolygon.Points.Add(new Vector2(0, HIT_HEIGHT));
            m_hitPolygon.Points.Add(new Vector2(HIT_WIDTH, HIT_LHEIGHT));
            m_hitPolygon.Points.Add(new Vector2(HIT_WIDTH, HIT_HEIGHT));
            m_hitPolygon.BuildEdgesOrdered();
        }

        public void Update(GameTime gameTime)
        {
            m_lastPosition = m_position;

            float dt = Global.Game.DeltaTime;

            if (m_lifeTimer < m_lifeTime)
            {
                m_lifeTimer += dt;

                // At speed 8 the slide reaches its end after 0.125 s, and the clamp then holds it
                // there.
                m_positionLerp += dt * m_positionLerpSpeed;
                m_colorLerp += dt * m_colorLerpSpeed;

                m_positionLerp = MathHelper.Clamp(m_positionLerp, 0, 1);
                m_colorLerp = MathHelper.Clamp(m_colorLerp, 0, 1);

                m_position3d = Vector3.Lerp(m_startPosition, m_endPosition, m_positionLerp);
                m_color = Vector3.Lerp(m_startColor, m_endColor, m_colorLerp);

                // The colour lerp bounces between its ends: at speed 4 it reaches the end colour
                // at about 0.25 s, turns back, and returns to the start colour near the 0.5 s
                // lifetime.
                if (m_colorLerp >= 1 || m_colorLerp <= 0)
                {
                    m_colorLerpSpeed = -m_colorLerpSpeed;
                }
            }
            else if (m_lifeTimer >= m_lifeTime)
            {
                // After the lifetime the colour is held at the start colour until the next Start.
                m_color = m_startColor;
            }

            m_position.X = m_position3d.X;
            m_position.Y = m_position3d.Y;

            UpdateHit(gameTime);
        }

        public void UpdateHit(GameTime gameTime)
        {
            if (!m_hasHit && m_lifeTimer >= m_hitTime)
            {
                m_hasHit = true;

                Vector2 offset = Vector2.Zero;

                // The box is built from the player position and facing saved at Start, not from
                // the sword's moving position; for a player at (10,0) with facing 1 the corners
                // are (10,0), (10,3), (4.8,3) and (4.8,0).
                offset = m_startPlayerPosition;
                m_hitPolygon.Points[0] = offset;
                offset.Y += HIT_HEIGHT;
                m_hitPolygon.Points[1] = offset;
                offset.X = m_startPlayerPosition.X + HIT_WIDTH * -m_startPlayerFacing;
                offset.Y = m_startPlayerPosition.Y;
                m_hitPolygon.Points[3] = offset;
                offset.Y += HIT_HEIGHT;
                m_hitPolygon.Points[2] = offset;
                // The points go round the box, and its edges are rebuilt from them.
                m_hitPolygon.BuildEdges();

                PolygonCollisionResult result;
                Polygon polygon;
                Vector2 translation = Vector2.Zero;
                for (int i = 0; i < Global.Game.ColliderList.Count; i++)
                {
                    polygon = Global.Game.ColliderList[i];
                    // Only colliders tagged Enemy are tested, and collider i is treated as enemy i
                    // - 1, so the collider order must line up with the enemy indices.
                    if (polygon.Tag == "Enemy")
                    {
                        result = CollisionDetection.PolygonCollision(ref m_hitPolygon, ref polygon, ref translation);
                        if (result.WillIntersect)
                        {
                            // The hurt effect spawns halfway between the sword and the enemy's
                            // centre; each enemy that is hit gets damage, a hurt effect and a hit
                            // sound.
                            Vector3 center = m_position3d;
                            center += (Global.Game.GetEnemy(i - 1).Polygon.Center3d - center) * 0.5f;
                            Global.Game.GetEnemy(i - 1).Damage(m_damage);
                            Global.Game.GetEnemy(i - 1).LaunchHurtFX(center, new Vector3(MathHelper.PiOver2, -m_rotation, 0));
                            Global.Game.Player.PlayQuickHitSound(m_position);
                        }
                    }
                }
            }
        }

        public void DrawAdditive(GameTime gameTime)
        {
            ModelMesh mesh = m_model.Meshes[0];
            BasicEffect effect = (BasicEffect)mesh.MeshParts[0].Effect;

            effect.View = Global.Game.View;
            effect.Projection = Global.Game.Projection;
            // XNA multiplies row vectors, so the transforms apply left to right: game world,
            // scale, mesh bone, a quarter turn about Y, the strike's Z rotation, and then
            // translation to the sword position.
            effect.World = Global.Game.World * Matrix.CreateScale(Vector3.One) * mesh.ParentBone.Transform * Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateRotationZ(m_rotation) * Matrix.CreateTranslation(m_position3d);
            effect.DiffuseColor = m_color;

            mesh.MeshParts[0].Effect = effect;
            mesh.Draw();
        }

        public int Damage
        {
            get { return m_damage; }
            set { m_damage = value; }
        }

        public void Start(Vector3 _position, int _facing, ref int _notWanted)
        {
            m_position3d = _position;
            m_hasHit = false;

            // Random.Next(3) gives 0 to 2; if that repeats _notWanted, the next pose is taken,
            // with 2 wrapping to 0, and the choice is written back so the caller's next Start
            // avoids it.
            m_currentIndex = Global.Game.Random.Next(3);
            if (m_currentIndex == _notWanted) // To keep from repeating signs.
            {
                m_currentIndex = m_currentIndex == 2 ? 0 : m_currentIndex + 1;
            }
            _notWanted = m_currentIndex;

            m_rotation = m_rotations[m_currentIndex] * _facing;

            m_startPosition = m_startPositions[m_currentIndex];
            // The offsets are mirrored by facing and then added to the start point: pose 1 with
            // facing -1 at (5,0,0) starts at (3,2,0) and ends at (8.5,0,0).
            m_startPosition.X *= _facing;
            m_startPosition += m_position3d;
            
            m_endPosition = m_endPositions[m_currentIndex];
            m_endPosition.X *= _facing;
            m_endPosition += m_position3d;

            m_color = m_startColor;

            m_positionLerp = 0;
            m_colorLerp = 0;

            // Setting the timer to 0 restarts the slide in Update, and together with m_hasHit
            // being cleared, it sets up the hit at 0.15 s.
            m_lifeTimer = 0;

            m_startPlayerPosition = Global.Game.Player.Position;
            m_startPlayerFacing = Global.Game.Player.GetFacing();
        }
    }
}
