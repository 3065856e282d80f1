/*
 * Drives a short spectral sword strike against one enemy. Start picks a random direction and sets
 * the blade to travel from 3 units ahead of the given point to 2 units behind it. Each Update
 * advances the timers, moves and colour-pulses the blade, then calls UpdateHit, which damages the
 * target once per Start after 0.15 s. DrawAdditive renders the model from the position, rotation
 * and colour that Update leaves. Until Start is first called no hit can fire, because m_hasHit
 * starts true.
 */
namespace Evnelio {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Evnelio.Physics;

    internal class GhostSword {

        /// <summary>
        /// Size of the box built in the constructor: 5.5 units long, spanning heights 1 to 3.
        /// </summary>
        const float HIT_WIDTH = 5.5f;
        const float HIT_LHEIGHT = 1.0f;
        const float HIT_HEIGHT = 3.0f;

        Model m_model;
        Vector2 m_position;
        Vector2 m_lastPosition;
        Vector2 m_startPlayerPosition;
        Vector3 m_position3d;
        float m_rotation;

        int m_targetID;
        Polygon m_hitPolygon = new Polygon();

        int m_currentIndex;

        Vector3 m_startPosition;
        Vector3 m_endPosition;

        Vector3 m_color;
        float m_colorLerp;
        
        /// <summary>
        /// m_lifeTimer counts from Start; the 0.5 s life and the 0.15 s hit moment are measured
        /// against it. Its initial value of 1 already passes the life, so a new sword stays idle
        /// until Start resets it.
        /// </summary>
        float m_lifeTime = 0.5f;
        float m_hitTime = 0.15f;
        float m_lifeTimer = 1.0f;
        bool m_hasHit = true;

        float m_positionLerp = 1.0f;
        float m_positionLerpSpeed = 8.0f;
        Vector3 m_startColor = Vector3.Zero;
        Vector3 m_endColor = Vector3.One;
        /// <summary>
        /// At speed 4 the colour goes from 0 to 1 in 0.25 s. Update flips the sign at either end,
        /// so over the 0.5 s life it rises from black to white and falls back.
        /// </summary>
        float m_colorLerpSpeed = 4.0f;
        int m_damage = 5;


        #region Accessors
        public int Damage {
            get { return m_damage; }
            set { m_damage = value; }
        }
        #endregion


        public GhostSword() {
            m_model = Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_Ghost");

            m_hitPolygon.Points.Add(new Vector2(0.0f, HIT_LHEIGHT));
            m_hitPolygon.Points.Add(new Vector2(0.0f, HIT_HEIGHT));
            m_hitPolygon.Points.Add(new Vector2(HIT_WIDTH, HIT_LHEIGHT));
            m_hitPolygon.Points.Add(new Vector2(HIT_WIDTH, HIT_HEIGHT));
            m_hitPolygon.BuildEdgesOrdered();
        }



        public void Update(GameTime gameTime) {
            m_lastPosition = m_position;

            float elapsedTime = Global.Game.DeltaTime;

            if (m_lifeTimer < m_lifeTime) {
                
                m_lifeTimer += elapsedTime;
                m_positionLerp += elapsedTime * m_positionLerpSpeed;
                m_colorLerp += elapsedTime * m_colorLerpSpeed;

                m_positionLerp = MathHelper.Clamp(m_positionLerp, 0, 1);
                m_colorLerp = MathHelper.Clamp(m_colorLerp, 0, 1);

                m_position3d = Vector3.Lerp(m_startPosition, m_endPosition, m_positionLerp);
                m_color = Vector3.Lerp(m_startColor, m_endColor, m_colorLerp);

                // If a previous strike ended with the speed negative, the first frame after Start
                // clamps the lerp back to 0, and this flip makes the speed positive again.
                if ((m_colorLerp >= 1.0f) || (m_colorLerp <= 0.0f)) {
                    m_colorLerpSpeed = -m_colorLerpSpeed;
                }
            }
            else if (m_lifeTimer >= m_lifeTime) {

                m_color = m_startColor;
            }

            m_position.X = m_position3d.X;
            m_position.Y = m_position3d.Y;

            UpdateHit(gameTime);
        }



        public void UpdateHit(GameTime gameTime) {

            if (!m_hasHit && (m_lifeTimer >= m_hitTime)) {
                m_hasHit = true;


                Vector3 point = m_position3d;
                // The effect point lies halfway from the blade to the enemy polygon's centre: a
                // blade at (0,0,0) and a centre at (4,2,0) give (2,1,0).
                point += (Global.Game.GetEnemy(m_targetID).Polygon.Center3d - point) * 0.5f;

                Global.Game.GetEnemy(m_targetID).Damage(m_damage);
                Global.Game.GetEnemy(m_targetID).LaunchHurtFX(point, new Vector3(MathHelper.PiOver2, -m_rotation, 0.0f));
            }
        }




        /// <summary>
        /// Needs the model's first mesh and first mesh part, with the part's effect a BasicEffect.
        /// The world matrix applies Global.Game.World, then a 1.5 scale, the bone transform, a
        /// quarter turn about Y, the blade angle about Z and finally the move to m_position3d.
        /// </summary>
        public void DrawAdditive(GameTime gameTime) {
            ModelMesh mesh = m_model.Meshes[0];

            BasicEffect effect = (BasicEffect)mesh.MeshParts[0].Effect;

            effect.View = Global.Game.View;
            effect.Projection = Global.Game.Projection;

            effect.World = Global.Game.World * Matrix.CreateScale(new Vector3(1.5f, 1.5f, 1.5f)) * mesh.ParentBone.Transform * Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateRotationZ(m_rotation) * Matrix.CreateTranslation(m_position3d);
            effect.DiffuseColor = m_color;

            mesh.MeshParts[0].Effect = effect;
            mesh.Draw();
        }




        public void Start(Vector3 _position, ref int _notWanted, int _targetID) {
            m_targetID = _targetID;
            m_position3d = _position;
            m_hasHit = false;

            // Each part is one of -1.0, -0.9 up to 0.9. Both can be 0 at once (1 chance in 400);
            // a zero vector cannot be normalised, so that case flies straight down instead.
            Vector2 direction = new Vector2((Global.Game.Random.Next(20) * 0.1f) - 1.0f, (Global.Game.Random.Next(20) * 0.1f) - 1.0f);
            if (direction == Vector2.Zero) {
                direction = -Vector2.UnitY;
            }
            direction = Vector2.Normalize(direction);

            m_currentIndex = Global.Game.Random.Next(3);

            // Successive calls never repeat an index, because a clash steps to the next value:
            // rolling 1 with _notWanted 1 gives 2, and rolling 2 with _notWanted 2 gives 0.
            if (m_currentIndex == _notWanted) {
                m_currentIndex = (m_currentIndex == 2) ? 0 : m_currentIndex + 1;
            }

            _notWanted = m_currentIndex;

            m_rotation = Global.ArcTanAngle(direction.X, direction.Y) + MathHelper.PiOver2;
            // The flight covers 5 units through _position. With direction (0.6, 0.8) it starts at
            // +(1.8, 2.4) and ends at -(1.2, 1.6).
            m_startPosition = m_position3d + (new Vector3(direction, 0.0f) * 3.0f);
            m_endPosition = m_position3d + (new Vector3(direction, 0.0f) * -2.0f);

            m_color = m_startColor;
            
            m_positionLerp = 0.0f;
            m_colorLerp = 0.0f;

            m_lifeTimer = 0.0f;
            m_startPlayerPosition = Global.Game.Player.Position;
        }


        /// <summary>
        /// True only during the 0.125 s flight, before the position lerp reaches 1.
        /// </summary>
        public bool Started() {
            return (m_positionLerp < 1.0f);
        }
    }
}
