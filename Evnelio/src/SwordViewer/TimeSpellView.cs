/*
 * Sword-viewer time spell that leaves a trail of ghost swords behind the blade. A fixed pool of 20
 * TimeSword objects is used as a ring: every m_swordSpawnTime of viewer time, the next sword in
 * turn is restarted at the current sword position and rotation, and all 20 are updated on each
 * call and drawn in DrawAdditive. Level 0 hides every sword and skips the trail; other levels set
 * each sword's ambient time from AMBIENT_TIMES, and NewLevel rebuilds the whole pool.
 */
using Microsoft.Xna.Framework;

namespace Evnelio.SwordViewer
{
    /// <summary>
    /// Time spell view
    /// </summary>
    class TimeSpellView : Power
    {
        /// <summary>
        /// The pool size fixes how many ghosts exist at once; with the 0.05 spawn interval, each
        /// sword is reused about every 20 × 0.05 = 1 unit of viewer time.
        /// </summary>
        protected TimeSword[] m_timeSwords = new TimeSword[20];
        protected const int DEF_TIME_DAMAGE = 3;

        /// <summary>
        /// Position
        /// </summary>
        protected Vector2 m_position;

        /// <summary>
        /// Position in 3D
        /// </summary>
        protected Vector3 m_position3d;

        /// <summary>
        /// Per-level tables indexed by m_level, so valid levels are 0–5.
        /// </summary>
        protected int[] MAX_HITS = { 0, 3, 4, 5, 6, 7 };
        protected float[] AMBIENT_TIMES = { 0, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f };

        /// <summary>
        /// Index of the next pool slot to restart, always kept within 0–19.
        /// </summary>
        protected int m_currentTimeSword;
        protected float m_swordSpawnTimer;
        protected float m_swordSpawnTime = 0.05f;
        protected bool m_started;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_level"></param>
        /// <param name="_refine"></param>
        public TimeSpellView(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;

            for (int i = 0; i < m_timeSwords.Length; i++)
            {
                m_timeSwords[i] = new TimeSword();

                if (m_level == 0)
                {
                    m_timeSwords[i].Visible = false;
                }
                else
                {
                    m_timeSwords[i].Visible = true;
                    m_timeSwords[i].AmbientTime = AMBIENT_TIMES[m_level];
                }
            }
        }

        /// <summary>
        /// Load sounds
        /// </summary>
        protected override void LoadSounds()
        {
            base.LoadSounds();
        }

        /// <summary>
        /// Destroy
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            m_position3d = Global.SwordViewer.SwordView.GetPositionAt(0.5f);
            m_position.X = m_position3d.X;
            m_position.Y = m_position3d.Y;

            if (m_level != 0)
            {
                UpdateSwordTrail(gameTime);

                bool end = true;

                if (m_started)
                {
                    if (end)
                    {
                        m_started = false;
                    }
                }
                
            }
        }

        /// <summary>
        /// Spawn time sword
        /// </summary>
        /// <param name="gameTime"></param>
        public void UpdateSwordTrail(GameTime gameTime)
        {
            m_swordSpawnTimer += Global.SwordViewer.DeltaTime;

            if (m_swordSpawnTimer >= m_swordSpawnTime)
            {
                // The timer is zeroed rather than reduced by the interval, so at most one sword
                // starts per call, however long the frame was.
                m_swordSpawnTimer = 0;

                m_timeSwords[m_currentTimeSword].Start();
                m_timeSwords[m_currentTimeSword].Position = m_position3d;
                m_timeSwords[m_currentTimeSword].RotationQuaternion = Global.SwordViewer.SwordView.Rotation;

                m_currentTimeSword++;
                // Wraps back to the first slot, so the oldest ghost is the one overwritten.
                if (m_currentTimeSword >= m_timeSwords.Length)
                {
                    m_currentTimeSword = 0;
                }
            }

            for (int i = 0; i < m_timeSwords.Length; i++)
            {
                // Every sword updates on each call, not only the newly started one, so older
                // ghosts keep advancing.
                m_timeSwords[i].Update();
            }
        }

        /// <summary>
        /// Draw alpha time swords
        /// </summary>
        /// <param name="gameTime"></param>
        public void DrawAdditive(GameTime gameTime)
        {
            // Draw sword ghosts
            for (int i = 0; i < m_timeSwords.Length; i++)
            {
                m_timeSwords[i].Draw();
            }
        }

        public void NewLevel(int _level)
        {
            m_level = _level;


            for (int i = 0; i < m_timeSwords.Length; i++)
            {
                // Replacing every sword with a new instance drops any ghosts currently in flight;
                // m_currentTimeSword and the spawn timer keep their values.
                m_timeSwords[i] = new TimeSword();

                if (m_level == 0)
                {
                    m_timeSwords[i].Visible = false;
                }
                else
                {
                    m_timeSwords[i].Visible = true;
                    m_timeSwords[i].AmbientTime = AMBIENT_TIMES[m_level];
                }
            }
        }



    }
}
