/*
 * Flies one animated bird sprite in a straight line from a start point to a target, and draws it
 * only while a flight is under way. Send sets up each flight. Until Send runs, ReachedTarget is
 * true and the direction is zero, so Update moves nothing and Draw shows nothing. When Loop is
 * set, Update starts the next flight itself on arrival.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class Bird
    {
        protected const float DEFAULT_FRAME_TIME = 0.04f;
        
        public bool Loop = false;
        public bool PingPong = false;

        public bool ReachedTarget = true;

        protected AnimatedSprite m_sprite;

        protected Vector2 m_start;
        protected Vector2 m_position;
        protected Vector2 m_offset;

        protected Vector2 m_target;
        protected Vector2 m_direction;

        protected const float DEFAULT_SPEED = 70f;
        protected float m_speed = 1f;
        protected float m_scale = 1f;

        public Bird()
        {
            m_sprite = new AnimatedSprite(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_birds"), 9, 1);
            m_sprite.Play(0);
            m_sprite.PingPong = true;
            m_sprite.FrameTime = 0.1f;
        }

        public void Update(GameTime _gameTime)
        {
            float delta = (float)_gameTime.ElapsedGameTime.TotalSeconds;

            // Arrival test: the direction is a unit vector, so this asks whether one more unit
            // along it would take the bird farther from the target. That is true once the bird has
            // passed the target, or is within half a unit of it on its line. For example, with 0.3
            // left the step would leave 0.7, so the flight counts as reached.
            bool reached = Vector2.DistanceSquared(m_position + m_direction, m_target) > Vector2.DistanceSquared(m_position, m_target);

            if (!reached)
            {
                m_position += m_direction * m_speed * delta;
                m_sprite.NewPosition(m_position + m_offset);
            }
            else
            {
                ReachedTarget = true;

                if (Loop)
                {
                    if (PingPong)
                    {
                        // The endpoints are passed swapped, and Send stores them that way, so each
                        // looped flight reverses the previous one.
                        Send(m_target, m_start, m_speed, m_scale);
                    }
                    else
                    {
                        Send(m_start, m_target, m_speed, m_scale);
                    }
                }
            }

            m_sprite.Update(_gameTime);
        }

        public void Draw(SpriteBatch _spriteBatch, GameTime _gameTime)
        {
            if (!ReachedTarget)
            {
                m_sprite.Draw(_spriteBatch, _gameTime);
            }
        }

        public Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public Vector2 Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        public void Send(Vector2 _start, Vector2 _end, float _speed, float _scale)
        {
            m_start = m_position = _start;
            m_target = _end;
            m_speed = _speed;
            m_scale = _scale;

            m_sprite.Rescale(m_scale);
            m_sprite.Play(0);

            // The random integer divided by 100 gives a fraction of about -0.2 to 0.2. Frame time
            // becomes 0.04 × (1 − fraction): a fraction of -0.2 gives 0.048, which keeps birds
            // from flapping in step.
            float offset = (float)Global.Rand.Next(-20, 20) / 100;

            m_sprite.FrameTime = DEFAULT_FRAME_TIME - (DEFAULT_FRAME_TIME * offset);

            m_direction = m_target - m_position;
            Vector2.Normalize(ref m_direction, out m_direction);

            ReachedTarget = false;
        }
    }
}
