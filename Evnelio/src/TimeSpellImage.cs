/*
 * Sweeps a time image across a target enemy several times, dealing damage once per pass and
 * stunning the enemy for the whole sequence. Start fixes the target, stuns it and works out the
 * start and end points from the player's facing. Each Update moves the image along its pass and
 * deals damage at the midpoint. After the last pass it releases the stun, and IsDone then returns
 * true. DrawAdditive draws the image and sets its rotation from the player's facing.
 */
using Microsoft.Xna.Framework;

namespace Evnelio
{
    class TimeSpellImage
    {
        /// <summary>
        /// RIGHT_ROTATION is about pi, a half turn.
        /// </summary>
        protected const float RIGHT_ROTATION = 3.1416f;
        protected const float HALF_WIDTH = 3;
        /// <summary>
        /// A pass lasts TIME seconds: the lerp grows by DeltaTime/0.1 each update, so at 60 frames
        /// per second a pass takes about 6 frames.
        /// </summary>
        protected const float TIME = 0.1f;

        protected TimeImage m_timeImage;
        protected Vector3 m_position;
        protected Vector3 m_halfWidth = new Vector3(HALF_WIDTH, 0, 0);
        protected Vector3 m_startPos;
        protected Vector3 m_endPos;
        protected float m_posLerp;
        protected int m_maxHits;
        protected int m_currentHit;
        protected int m_targetEnemy;
        protected bool m_started;
        protected bool m_hasHit;
        protected int m_damage;

        public TimeSpellImage(int _damage, int _maxHits)
        {
            m_timeImage = new TimeImage();
            m_maxHits = _maxHits;
            m_damage = _damage;
        }

        public void Update()
        {
            m_timeImage.Update();

            // Before Start, or once all hits are done, Update only animates the image.
            if (m_currentHit < m_maxHits && m_started)
            {
                // A long frame carries the image to the end of its pass in one step, and the lerp
                // value never goes past 1.
                m_posLerp += MathHelper.Clamp(Global.Game.DeltaTime/TIME, 0, 1);
                m_posLerp = MathHelper.Clamp(m_posLerp, 0, 1);
                m_timeImage.Position = Vector3.Lerp(m_startPos, m_endPos, m_posLerp);

                // A pass ends only once it has dealt its damage, then rewinds the lerp and clears
                // the hit flag, so each pass deals damage exactly once.
                if (m_posLerp >= 1 && m_hasHit)
                {
                    m_posLerp = 0;
                    m_currentHit++;
                    m_hasHit = false;

                    if (m_currentHit < m_maxHits)
                    {
                        m_timeImage.Start();
                    }
                    else
                    {
                        m_started = false;
                        Global.Game.GetEnemy(m_targetEnemy).Stun(false);
                    }
                }
                else
                {
                    // Damage lands on the first frame the image is at or past the midpoint of its
                    // pass.
                    if (!m_hasHit && m_posLerp >= 0.5f)
                    {
                        m_hasHit = true;
                        Global.Game.GetEnemy(m_targetEnemy).Damage(m_damage);
                        Global.Game.GetEnemy(m_targetEnemy).LaunchHurtFX(
                            Global.Game.GetEnemy(m_targetEnemy).Polygon.Center3d, 
                            new Vector3(
                                MathHelper.PiOver2, 
                                Global.Game.Random.Next(3), 
                                0
                            ));
                    }
                }
            }
        }

        public void DrawAdditive(GameTime gameTime)
        {
            m_timeImage.Draw();
            // Rotation is set after Draw, so a change of facing shows on the next draw.
            if (Global.Game.Player.GetFacing() == 1)
            {
                m_timeImage.Rotation = new Vector3(RIGHT_ROTATION, 0, 0);
            }
            else
            {
                m_timeImage.Rotation = Vector3.Zero;
            }
        }

        public int Damage
        {
            get { return m_damage; }
            set { m_damage = value; }
        }

        public int MaxHits
        {
            get { return m_maxHits; }
            set { m_maxHits = value; }
        }

        public void Start(int _enemy)
        {
            m_started = true;
            m_targetEnemy = _enemy;
            m_currentHit = 0;
            // The image is centred on the enemy horizontally and on the player vertically, at
            // depth 1.
            m_position.X = Global.Game.GetEnemy(m_targetEnemy).Polygon.Center.X;
            m_position.Y = Global.Game.Player.Polygon.Center.Y;
            m_position.Z = 1;
            m_timeImage.Start();

            // The stun lasts until the last pass ends in Update.
            Global.Game.GetEnemy(m_targetEnemy).Stun(true);

            if (Global.Game.Player.GetFacing() == 1)
            {
                // Facing 1 sweeps from 3 units left of centre to 1.5 right of it, so the midpoint
                // where damage lands is 0.75 left of centre. The other facing is the mirror image.
                m_startPos = m_position - m_halfWidth;
                m_endPos = m_position + m_halfWidth * 0.5f;
            }
            else
            {
                m_endPos = m_position - m_halfWidth * 0.5f;
                m_startPos = m_position + m_halfWidth;
            }
        }

        public bool IsDone()
        {
            // Returns true before the first Start and again after the last pass.
            return !m_started;
        }
    }
}
