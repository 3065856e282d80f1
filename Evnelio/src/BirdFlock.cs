/*
 * Sends a fixed pool of Bird objects one at a time, in round-robin order, from a start point to an
 * end point, with random timing, position, speed and scale. Update advances every bird and gives
 * each the flock Position as its Offset, then runs a send timer. When the timer is full it waits
 * for the next bird in turn to report ReachedTarget before sending it, so one slow bird holds back
 * the rest. Draw draws every bird, sent or not.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace Evnelio
{
    class BirdFlock
    {
        protected Vector2 m_position;
        protected Bird[] m_birds;
        protected int m_currentBird;
        protected float m_speed;
        protected float m_scale;

        protected Vector2 m_start;
        protected Vector2 m_end;

        public float SendTime = .5f;
        public float RandomSendTime = .5f;
        protected float m_sendTimer;
        protected float m_sendTime;

        public int RandomPosOffset;
        public float RandomSpeed;
        public float RandomScale;

        //Constructor
        public BirdFlock(int _count, Vector2 _start, Vector2 _end, float _speed, float _scale)
        {
            m_birds = new Bird[_count];
            for (int x = 0; x < m_birds.Length; x++)
            {
                m_birds[x] = new Bird();
                m_birds[x].Loop = false;
                m_birds[x].PingPong = false;
                m_birds[x].Position = new Vector2(-1000, -1000);
            }

            m_start = _start;
            m_end = _end;
            m_speed = _speed;
            m_scale = _scale;

            // Copies SendTime as it is now (0.5). Object initializers run after the constructor,
            // so a different SendTime only applies from the second send onward.
            m_sendTime = SendTime;
        }

        public void Update(GameTime _gameTime)
        {
            float time = (float)_gameTime.ElapsedGameTime.TotalSeconds;

            for (int x = 0; x < m_birds.Length; x++)
            {
                m_birds[x].Update(_gameTime);
                m_birds[x].Offset = m_position;
            }

            if (m_sendTimer < m_sendTime)
            {
                m_sendTimer += time;
            }
            else if (m_birds[m_currentBird].ReachedTarget)
            {
                m_sendTimer = 0;
                // With the defaults (SendTime 0.5 and RandomSendTime 0.5), a factor of -1 makes
                // the next send immediate and a factor near 1 makes it about one second.
                float randomFactor = Global.Rand.Next(-100, 100) / 100f;
                m_sendTime = SendTime + (randomFactor * RandomSendTime);

                // The same offset shifts both start and end, so each bird flies a parallel copy of
                // the base path.
                Vector2 randomPos = new Vector2(Global.Rand.Next(-RandomPosOffset, RandomPosOffset), Global.Rand.Next(-RandomPosOffset, RandomPosOffset));
                // One factor drives both speed and scale, so with positive RandomSpeed and
                // RandomScale the faster birds are also the larger ones.
                randomFactor = Global.Rand.Next(-100, 100) / 100f;
                m_birds[m_currentBird].Send(m_start + randomPos, m_end + randomPos, m_speed + (randomFactor * RandomSpeed), m_scale + (randomFactor * RandomScale));
                m_currentBird++;
                if (m_currentBird >= m_birds.Length)
                {
                    m_currentBird = 0;
                }
            }
        }

        public void Draw(SpriteBatch _spriteBatch, GameTime _gameTime)
        {
            for (int x = 0; x < m_birds.Length; x++)
            {
                m_birds[x].Draw(_spriteBatch, _gameTime);
            }
        }

        public Vector2 Position
        {
            get
            {
                return m_position;
            }
            set
            {
                m_position = value;
            }
        }
    }
}
