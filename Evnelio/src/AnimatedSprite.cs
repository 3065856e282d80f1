/*
 * Plays a sprite-sheet animation by moving a source rectangle across the columns of one row of a
 * texture cut into equal frames. The constructor works out the frame size from the texture and the
 * column and row counts. Play picks a row and starts playback. Update moves to the next column
 * every FrameTime seconds, then loops, ping-pongs or stops at the end. Draw copies the current
 * frame into a destination rectangle that NewPosition and Rescale adjust.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{

    // Description: An animated sprite
    class AnimatedSprite
    {
        public bool Enabled = true;
        public float FrameTime = 0.1f;
        public bool PingPong;
        public bool Loop = true;
        public int m_horFrameCount = 1;
        public int m_verFrameCount = 1;

        protected bool m_ping = true;

        protected Texture2D m_texture;

        protected float m_frameWidth;
        protected float m_frameHeight;

        protected Rectangle m_rectangle;
        protected Rectangle m_sourceRectangle;

        protected bool m_playing;
        protected int m_horFrame;
        protected int m_verFrame;

        protected float m_animTimer;

        protected float m_deltaTime;


        // Constructor: Will set up the animated sprite.
        public AnimatedSprite(Texture2D _texture, int _horAmount, int _verAmount)
        {
            m_texture = _texture;

            m_horFrameCount = _horAmount;
            m_verFrameCount = _verAmount;

            // Frame size is the texture size divided, in integers, by the counts: a 256x128
            // texture with 4 columns and 2 rows gives 64x64 frames. A count of zero throws here.
            m_rectangle = new Rectangle(0, 0, m_texture.Width/_horAmount, m_texture.Height/_verAmount);

            // The source rectangle starts as the top-left frame because the destination starts at
            // 0,0 with the frame's size.
            m_sourceRectangle = m_rectangle;

            m_frameWidth = m_rectangle.Width;
            m_frameHeight = m_rectangle.Height;
        }

        // Method: This section will update the animation and play it.
        public void Update(GameTime _gameTime)
        {
            m_deltaTime = (float)_gameTime.ElapsedGameTime.TotalSeconds;

            if (this.Enabled && m_playing)
            {
                m_animTimer += m_deltaTime;

                // The timer is set to zero rather than reduced by FrameTime, so leftover time is
                // dropped and each update moves at most one frame.
                if (m_animTimer >= FrameTime)
                {
                    m_horFrame += (m_ping ? 1 : -1);
                    m_animTimer = 0;

                    if (m_horFrame >= m_horFrameCount || m_horFrame < 0)
                    {
                        if (PingPong)
                        {
                            // To reverse, ping-pong steps back two frames. With 4 columns, a
                            // forward step to 4 lands on 2 and a backward step to -1 lands on 1,
                            // and the direction flips.
                            m_horFrame -= (m_ping ? 2 : -2);
                            m_ping = !m_ping;
                        }
                        else if (Loop)
                        {
                            m_horFrame = 0;
                        }
                        else
                        {
                            // Without Loop the animation stops on its last frame.
                            m_horFrame = m_horFrameCount - 1;
                            m_playing = false;
                        }
                    }

                    m_sourceRectangle.X = (int)(m_horFrame * m_frameWidth);
                    // The row is applied only here, so a row chosen by Play shows after the next
                    // frame step.
                    m_sourceRectangle.Y = (int)(m_verFrame * m_frameHeight);
                }

            }
        }

        // Method: Draws the animation on the screen.
        public void Draw(SpriteBatch _spriteBatch, GameTime _gameTime)
        {
            _spriteBatch.Draw(m_texture, m_rectangle, m_sourceRectangle, Color.White);
        }

        public void NewPosition(Vector2 _position)
        {
            m_rectangle.X = (int)_position.X;
            m_rectangle.Y = (int)_position.Y;
        }

        /// <summary>
        /// Scaling always starts from the unscaled frame size, so repeated calls don't compound.
        /// </summary>
        public void Rescale(float _scale)
        {
            m_rectangle.Width = (int)(m_frameWidth * _scale);
            m_rectangle.Height = (int)(m_frameHeight * _scale);
        }

        // Method: Starts the animation at the specified row.
        public void Play(int _verAnim)
        {
            // Play leaves m_animTimer and the ping-pong direction as they were.
            m_horFrame = 0;
            m_verFrame = _verAnim;
            m_playing = true;
        }
    }
}
